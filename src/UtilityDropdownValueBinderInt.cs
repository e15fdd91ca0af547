/*
 * Binds a TMP dropdown to a public static int field of Parameter found by name and stores the
 * selected option's index directly. Start selects the option at the field's current value, and
 * later selections write their index back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Reflection;

public class UtilityDropdownValueBinderInt : MonoBehaviour
{
    [SerializeField] private string parameterName;
    [SerializeField] private TMP_Dropdown tmpDropdown;

    void Start()
    {
        if (tmpDropdown == null || string.IsNullOrEmpty(parameterName))
        {
            Debug.LogWarning("Dropdown or parameter name is not set.");
            return;
        }

        // 現在の値を読み取り、ドロップダウンに反映
        FieldInfo field = typeof(Parameter).GetField(parameterName, BindingFlags.Static | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(int))
        {
            int value = (int)field.GetValue(null);
            // Setting without notify keeps this first sync from firing the change handler; a field
            // value of 2 selects the third option.
            tmpDropdown.SetValueWithoutNotify(value);
        }
        else
        {
            Debug.LogError($"Static int field '{parameterName}' not found in Parameter.cs");
            return;
        }

        tmpDropdown.onValueChanged.AddListener(OnTMPDropdownValueChanged);
    }

    private void OnTMPDropdownValueChanged(int index)
    {
        FieldInfo field = typeof(Parameter).GetField(parameterName, BindingFlags.Static | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(int))
        {
            field.SetValue(null, index); // インデックス値をそのまま保存
        }
    }
}
