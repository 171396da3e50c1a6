using TMPro;
using UnityEngine;

/// <summary>
/// DropDown Sample for use with select multi entries.
/// </summary>
public class DropdownSample : MonoBehaviour
{
    /// <summary>
    /// Result displaying text.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI text;

    /// <summary>
    /// First dropdown menu.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown dropdownWithoutPlaceholder;

    /// <summary>
    /// Second dropdown menu.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown dropdownWithPlaceholder;

    /// <summary>
    /// Evaluates the selected values / positions of the dropdown menues.
    /// </summary>
    public void OnButtonClick()
    {
        // Only the placeholder dropdown's value decides. -1 or less shows the error text.
        text.text = dropdownWithPlaceholder.value > -1
            ? $"Selected values:\n{dropdownWithoutPlaceholder.value.ToString()} - {dropdownWithPlaceholder.value.ToString()}"
            : "Error: Please make a selection";
    }
}
