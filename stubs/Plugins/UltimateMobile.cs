// Stand-in for Ultimate Mobile's billing client: no store here. Connect connects at once and raises
// the result; there is no purchase call, so nothing paid can be had from it.
using System;

public class UM_BillingConnectionResult
{
    public bool isSuccess = true;
}

public class UM_InAppPurchaseManager
{
    public static UM_InAppPurchaseManager Client { get; } = new UM_InAppPurchaseManager();

    public bool IsConnected { get; private set; }

    public event Action<UM_BillingConnectionResult> OnServiceConnected;

    public void Connect()
    {
        IsConnected = true;
        OnServiceConnected?.Invoke(new UM_BillingConnectionResult());
    }
}
