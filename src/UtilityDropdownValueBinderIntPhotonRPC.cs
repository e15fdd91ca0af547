/*
 * Binds a dropdown to a public static int field of Parameter and keeps it the same across Photon
 * clients. Options are matched by their label read as an integer, not by position. A selection
 * sends a buffered RPC with the field name and value. Each client, the sender included, writes the
 * field and moves its own dropdown to the matching option.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Reflection;
using Photon.Pun;

public class UtilityDropdownValueBinderIntPhotonRPC : MonoBehaviourPun
{
    // バインド対象の Parameter 名
    [SerializeField] private string parameterName;

    // Photon RPC対象のドロップダウン
    [SerializeField] private TMP_Dropdown tmpDropdown;

    void Start()
    {
        if (tmpDropdown == null || string.IsNullOrEmpty(parameterName))
        {
            Debug.LogWarning("Dropdown or parameter name is not set.");
            return;
        }

        // Parameter クラスから値を取得して Dropdown に反映
        FieldInfo field = typeof(Parameter).GetField(parameterName, BindingFlags.Static | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(int))
        {
            int value = (int)field.GetValue(null);
            // With options "10", "20", "30" and a field value of 20 this gives index 1; if nothing
            // matches, the dropdown keeps its current selection.
            int index = FindIndexByLabelValue(value);
            if (index >= 0)
            {
                tmpDropdown.SetValueWithoutNotify(index);
            }
        }
        else
        {
            Debug.LogError($"Static int field '{parameterName}' not found in Parameter.cs");
            return;
        }

        // 値が変更されたときに Photon RPC を送信
        tmpDropdown.onValueChanged.AddListener(OnTMPDropdownValueChanged);
    }

    private void OnTMPDropdownValueChanged(int index)
    {
        if (index < 0 || index >= tmpDropdown.options.Count)
            return;

        string selectedText = tmpDropdown.options[index].text;

        // A label that does not parse as an integer sends nothing.
        if (int.TryParse(selectedText, out int selectedValue))
        {
            photonView.RPC(nameof(RPC_SetParameter), RpcTarget.AllBuffered, parameterName, selectedValue);
        }
    }

    // Photon 経由で全クライアントに値を設定する RPC
    [PunRPC]
    private void RPC_SetParameter(string paramName, int value)
    {
        FieldInfo field = typeof(Parameter).GetField(paramName, BindingFlags.Static | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(int))
        {
            field.SetValue(null, value);

            int index = FindIndexByLabelValue(value);
            if (index >= 0)
            {
                // Set without notify so that applying a received value does not send another RPC.
                tmpDropdown.SetValueWithoutNotify(index);
            }
        }
    }

    // Dropdown内の表示値に基づいて index を検索
    private int FindIndexByLabelValue(int value)
    {
        // Returns the first option whose label parses to the value; labels that do not parse are
        // skipped.
        for (int i = 0; i < tmpDropdown.options.Count; i++)
        {
            if (int.TryParse(tmpDropdown.options[i].text, out int optionValue))
            {
                if (optionValue == value)
                    return i;
            }
        }
        return -1;
    }
}
