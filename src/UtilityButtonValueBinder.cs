/*
 * Binds a button to a public static bool field of Parameter, chosen by name through reflection.
 * Start reads the field once into currentValue and shows it. Each click flips currentValue, writes
 * it back to the field and refreshes the label and the image colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Reflection;

public class UtilityButtonValueBinder : MonoBehaviour
{
    [SerializeField] private string parameterName;
    [SerializeField] private Button toggleButton;
    [SerializeField] private TMP_Text valueDisplayText;

    [Header("Optional Visuals")]
    [SerializeField] private Image targetImage;
    [SerializeField] private string labelOn = "ON";
    [SerializeField] private string labelOff = "OFF";
    [SerializeField] private Color32 colorOn = new Color32(27, 183, 120, 255);
    [SerializeField] private Color32 colorOff = new Color32(0, 0, 0, 255);

    private bool currentValue;

    void Start()
    {
        // Without a button or a name no listener is added, so the button does nothing.
        if (toggleButton == null || string.IsNullOrEmpty(parameterName))
        {
            Debug.LogWarning("Button or parameter name is not set.");
            return;
        }

        // パラメータ取得
        FieldInfo field = typeof(Parameter).GetField(parameterName, BindingFlags.Static | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(bool))
        {
            currentValue = (bool)field.GetValue(null);
            UpdateDisplay(currentValue);
        }
        else
        {
            Debug.LogError($"Static bool field '{parameterName}' not found in Parameter.cs");
            return;
        }

        // Reached only when the field exists and is a bool.
        toggleButton.onClick.AddListener(OnToggleButtonClicked);
    }

    private void OnToggleButtonClicked()
    {
        // Flips the copy cached at Start rather than a fresh read, so the written value is the
        // inverse of the last value this binder saw.
        currentValue = !currentValue;
        Debug.Log(parameterName + " は " + currentValue + "です");

        FieldInfo field = typeof(Parameter).GetField(parameterName, BindingFlags.Static | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(bool))
        {
            field.SetValue(null, currentValue);
        }

        UpdateDisplay(currentValue);
    }

    /// <summary>
    /// The text and the image are optional; each is updated only when it is assigned.
    /// </summary>
    private void UpdateDisplay(bool value)
    {
        if (valueDisplayText != null)
        {
            valueDisplayText.text = value ? labelOn : labelOff;
        }

        if (targetImage != null)
        {
            targetImage.color = value ? colorOn : colorOff;
        }
    }
}
