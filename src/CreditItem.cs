/*
 * Holds the three text labels of one credits entry.
 */
using TMPro;
using UnityEngine;

public class CreditItem : MonoBehaviour
{
    public TextMeshProUGUI assetName;
    public TextMeshProUGUI author;
    public TextMeshProUGUI link;
}
