/*
 * Writes one CSV row per logging interval for this dialog channel while Parameter.isCsvLogging is
 * on. Each row holds a timestamp and every player row's engagement in this channel's column.
 * Update watches the flag and starts or stops the writing coroutine when it changes. The first
 * start in the process picks a timestamped folder that all logger instances share, so every
 * channel writes into one folder with one file per channel ID.
 */
using Photon.Pun;
using UnityEngine;
using System.Collections;
using System.IO;
using System;

public class DialogNodeCsvLogger : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    /// <summary>
    /// Column of Parameter.engagement that this logger reads and the number in the file name; it
    /// stays 0 when the instantiation data is empty.
    /// </summary>
    private int dialogID;

    private bool wasLogging = false;

    /// <summary>
    /// Static, so the folder is chosen once per run; after a stop and restart of logging, rows are
    /// appended to the same files and the header is skipped because the file already exists.
    /// </summary>
    private static string sharedLogDirectory = null;

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (photonView.InstantiationData != null && photonView.InstantiationData.Length > 0)
        {
            dialogID = (int)photonView.InstantiationData[0];
        }
    }

    private void Update()
    {
        if (Parameter.isCsvLogging)
        {
            if (!wasLogging)
            {
                wasLogging = true;
                // The folder must exist before the coroutine writes the header, which runs at once
                // inside StartCoroutine up to its first yield.
                EnsureLogDirectoryCreated();

                StartCoroutine(LogEngagementValues());
            }
        }
        else
        {
            if (wasLogging)
            {
                wasLogging = false;
                StopAllCoroutines();
            }
        }
    }

    private void EnsureLogDirectoryCreated()
    {
        if (sharedLogDirectory != null) return;

        string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        sharedLogDirectory = Path.Combine(GetLogBasePath(), "CSV_" + timestamp);

        if (!Directory.Exists(sharedLogDirectory))
        {
            Directory.CreateDirectory(sharedLogDirectory);
            Debug.Log("Created shared log folder: " + sharedLogDirectory);
        }
    }

    private string GetLogBasePath()
    {
        return Application.dataPath; // Assets/ 配下 （必要に応じて変更）
    }

    private IEnumerator LogEngagementValues()
    {
        int rowCount = Parameter.engagement.GetLength(0);
        string path = Path.Combine(sharedLogDirectory, $"d_{dialogID}.csv");

        // ヘッダー生成（timeを先頭に）
        string header = "time";
        // Player columns run from 1 to rowCount-1, so row 0 is never logged; with the 21-row table
        // the header is time,1,...,20.
        for (int p = 1; p < rowCount; p++)
        {
            header += $",{p}";
        }

        if (!File.Exists(path)) File.WriteAllText(path, header + Environment.NewLine);

        while (true)
        {
            string rowStr = DateTime.Now.ToString("HH:mm:ss.fff");
            for (int p = 1; p < rowCount; p++)
            {
                float val = Parameter.engagement[p, dialogID];
                // Values are offset to encode state: +1 when the player records into this channel
                // and +2 when also speaking, so engagement 0.400 while speaking here is written as
                // 2.400.
                if(Parameter.recordingChannel[p] == dialogID)
                {
                    val = val + 1;
                    if(Parameter.isSpeaking[p])
                    {
                        val = val + 1;
                    }
                }
                rowStr += "," + val.ToString("F3");
            }

            File.AppendAllText(path, rowStr + Environment.NewLine);
            // The interval is read on each pass, so a change to Parameter.logIntervalSeconds
            // applies from the next row.
            yield return new WaitForSeconds(Parameter.logIntervalSeconds);
        }
    }
}
