// Stand-in for Stan's Assets' Google Analytics client: no network. Each hit is logged with every
// field that it got, so that the game's analytics can be seen and tested.
using UnityEngine;

namespace SA.Analytics.Google
{
    public class Manager
    {
        public static Manager Client { get; } = new Manager();

        public void StartSession()
        {
            Debug.Log("GA session start");
        }

        public void SendEventHit(string category, string action, string label, int value, bool nonInteraction)
        {
            Debug.Log(string.Format("GA event: category={0} action={1} label={2} value={3} nonInteraction={4}", category, action, label, value, nonInteraction));
        }

        public void SendUserTimingHit(string category, string variable, int time, string label)
        {
            Debug.Log(string.Format("GA timing: category={0} variable={1} time={2} label={3}", category, variable, time, label));
        }

        public void SendItemHit(string transactionId, string name, string sku, float price, int quantity, string category, string currency)
        {
            Debug.Log(string.Format("GA item: transaction={0} name={1} sku={2} price={3} quantity={4} category={5} currency={6}", transactionId, name, sku, price, quantity, category, currency));
        }
    }
}
