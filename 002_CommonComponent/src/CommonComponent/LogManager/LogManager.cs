/*
 * Appends timestamped lines to a performance log under Application.persistentDataPath and echoes
 * each line to the Unity console. The instance is found in the scene on first use and then cached.
 */
using System;
using System.IO;
using UnityEngine;

namespace CommonComponent.LogManager
{
    /// <summary>
    /// Keeps the performance log: a file under the persistent data path, each line also printed.
    /// </summary>
    public class LogManager : MonoBehaviour
    {
        private static LogManager logManager;

        [SerializeField]
        private string performanceLogFile = "PerformanceLog.txt";

        public static LogManager instance
        {
            get
            {
                // Unity's bool test is also false for a destroyed object, so a destroyed cached
                // instance is searched for again. The result is null when the scene has none.
                if (!logManager)
                {
                    logManager = FindObjectOfType(typeof(LogManager)) as LogManager;
                }
                return logManager;
            }
        }

        public void PerformanceLog(string line)
        {
            // Makes sure the folder exists so that AppendAllText can create the file in it.
            Directory.CreateDirectory(Application.persistentDataPath);
            File.AppendAllText(Path.Combine(Application.persistentDataPath, performanceLogFile), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line + Environment.NewLine);
            Debug.Log(line);
        }
    }
}
