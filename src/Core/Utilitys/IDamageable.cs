namespace Core.Utilitys
{
    public interface IDamageable
    {
        void Damage(float damageTaken);
    }
}
