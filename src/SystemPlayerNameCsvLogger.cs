/*
 * Writes a row of player names to a CSV file at a fixed interval while Parameter.isCsvLogging is
 * true. Update watches the flag for changes: switching it on makes sure the output folder exists
 * and starts the logging coroutine, and switching it off stops the coroutine. The folder path is
 * static, so it is chosen once and later logging runs append to the same file.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

public class SystemPlayerNameCsvLogger : MonoBehaviour
{
    /// <summary>
    /// The flag value seen on the last frame, so each off-to-on change starts the coroutine only
    /// once.
    /// </summary>
    private bool wasLogging = false;

    // YYYYMMDDHHmmss 形式の共通フォルダ名
    private static string sharedLogDirectory = null;

    // UTF-8 with BOM
    private static readonly Encoding utf8Bom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: true);

    void Update()
    {
        if (Parameter.isCsvLogging && !wasLogging)
        {
            wasLogging = true;
            EnsureLogDirectoryCreated();
            StartCoroutine(LogPlayerNames());
        }

        if (!Parameter.isCsvLogging && wasLogging)
        {
            wasLogging = false;
            StopAllCoroutines();
        }
    }

    private void EnsureLogDirectoryCreated()
    {
        if (sharedLogDirectory != null) return;

        string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        string basePath = GetLogBasePath();
        sharedLogDirectory = Path.Combine(basePath, "CSV_" + timestamp);

        if (!Directory.Exists(sharedLogDirectory))
        {
            Directory.CreateDirectory(sharedLogDirectory);
            Debug.Log($"Created shared log folder: {sharedLogDirectory}");
        }
    }

    private string GetLogBasePath()
    {
        return Application.dataPath;
    }

    IEnumerator LogPlayerNames()
    {
        string filePath = Path.Combine(sharedLogDirectory, "playername.csv");

        // ヘッダー作成（20人分）
        string header = "time";
        for (int i = 1; i <= 20; i++)
        {
            header += $",{i}";
        }

        // The header is written only when the file is new, so restarting logging adds rows under
        // the existing header.
        if (!File.Exists(filePath)) File.WriteAllText(filePath, header + Environment.NewLine, utf8Bom);

        while (true)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff");
            for (int i = 1; i <= 20; i++)
            {
                string name = Parameter.playerName[i] ?? "";
                // Commas in a name become spaces so each name stays in its own column; a null name
                // gives an empty cell.
                line += "," + name.Replace(",", " ");
            }
            File.AppendAllText(filePath, line + Environment.NewLine, utf8Bom);
            yield return new WaitForSeconds(Parameter.logIntervalSeconds);
        }
    }
}
