/*
 * A bool-result popup whose behavior comes entirely from IVBasePopup<bool>.
 */
using UnityEngine;

public class IVWaitingPopup : IVBasePopup<bool>
{
}
