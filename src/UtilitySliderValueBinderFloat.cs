/*
 * Binds a slider to a public static float field of Parameter found by name. Start sets the slider
 * range, loads the field value and shows it with two decimals. Each slider move writes the new
 * value to the field and updates the text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Reflection;

public class UtilitySliderValueBinderFloat : MonoBehaviour
{
    [SerializeField] private string parameterName;
    [SerializeField] private Slider targetSlider;
    [SerializeField] private float minValue = 0f;
    [SerializeField] private float maxValue = 1f;
    [SerializeField] private TMP_Text valueDisplayText;

    void Start()
    {
        if (targetSlider == null || string.IsNullOrEmpty(parameterName))
        {
            Debug.LogWarning("Slider or parameter name is not set.");
            return;
        }

        // スライダーの範囲を設定
        targetSlider.minValue = minValue;
        // The range is set before the value so the loaded value is clamped into it; the field
        // keeps its stored value until the slider moves.
        targetSlider.maxValue = maxValue;

        // 現在の値を読み取って表示
        FieldInfo field = typeof(Parameter).GetField(parameterName, BindingFlags.Static | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(float))
        {
            float value = (float)field.GetValue(null);
            targetSlider.value = value;
            UpdateValueDisplay(value);
        }
        else
        {
            Debug.LogError($"Static float field '{parameterName}' not found in Parameter.cs");
        }

        // Added after the first value is set so that loading does not write back. It is also added
        // when the field is missing, and moves then only update the text.
        targetSlider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    private void OnSliderValueChanged(float newValue)
    {
        FieldInfo field = typeof(Parameter).GetField(parameterName, BindingFlags.Static | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(float))
        {
            field.SetValue(null, newValue);
        }

        UpdateValueDisplay(newValue);
    }

    private void UpdateValueDisplay(float value)
    {
        if (valueDisplayText != null)
        {
            // For example, 0.5 shows as "0.50".
            valueDisplayText.text = value.ToString("F2"); // 任意のフォーマット
        }
    }
}
