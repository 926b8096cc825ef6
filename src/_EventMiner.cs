using UnityEngine;

/// <summary>
/// One miner of an event shaft.
/// </summary>
public class _EventMiner : MonoBehaviour
{
    private bool isIdle = true;
    private _EventMineShaft mineShaft;

    public void Initialize(_EventMineShaft mineShaft)
    {
        this.mineShaft = mineShaft;
    }

    public void StartMining()
    {
    }

    public bool IsIdle
    {
        get { return isIdle; }
    }
}
