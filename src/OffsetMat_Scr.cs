using System.Collections;
using UnityEngine;

public class OffsetMat_Scr : MonoBehaviour
{
    [SerializeField]
    private int _materialNum;

    [SerializeField]
    private float _timeBeiond;
    [SerializeField]
    private float _offsetLength;

    private int incrementI;

    private MeshRenderer _meshRenderer;
    private WaitForSeconds _waitForSenonds;

    private void OnEnable()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
        _waitForSenonds = new WaitForSeconds(_timeBeiond);
        StartCoroutine(SetOffset());
    }
    /// <summary>
    /// After a wait, the texture is shifted right by _offsetLength six times, then reset to zero;
    /// the counter then becomes 1, so after the first cycle only five shifts come before each
    /// reset.
    /// </summary>
    private IEnumerator SetOffset()
    {
        while (true)
        {
            yield return _waitForSenonds;
            if(incrementI < 6)
            {
                // Reading .materials gives per-renderer material instances, so the scroll affects
                // only this object.
                _meshRenderer.materials[_materialNum].SetTextureOffset("_MainTex", Vector2.right * (_meshRenderer.materials[_materialNum].GetTextureOffset("_MainTex").x + _offsetLength));
            }
            else
            {
                incrementI = 0;
                _meshRenderer.materials[_materialNum].SetTextureOffset("_MainTex", Vector2.zero);
            }
            incrementI++;
        }
    }
}
