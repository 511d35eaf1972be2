/*
 * Buffers timestamped log lines in a public in-memory list and appends them to a text file,
 * emptying the list after each successful write and printing failures to the console instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using MediaDevices;


public class FileLogger
{
    private readonly string filePath;
    public List<string> messages = new List<string>();

    public FileLogger(string filePath)
    {
        this.filePath = filePath;
        messages = new List<string>();
    }

    public void Clear()
    {
        try
        {
            // Deleting first, then opening with FileMode.Create, leaves an empty file at the path
            // whether or not one existed.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                // Do nothing, just create a new file
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error creating log file: " + ex.Message);
        }
    }

    public void Log(string message)
    {
        // DateTime.Now gives local time, formatted by the current culture.
        messages.Add($"{DateTime.Now} - {message}");
        UpdateLog();
    }

    public void UpdateLog()
    {
        if (messages.Count > 0)
        {
            try
            {
                // AppendText creates the file if it is missing.
                using (StreamWriter sw = File.AppendText(filePath))
                {
                    foreach (string msg in messages)
                    {
                        sw.WriteLine(msg);
                    }
                }
                // The list is cleared only after the writer closes without error, so a failed
                // write keeps the messages queued and the next Log retries them.
                messages.Clear();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error logging: " + ex.Message);
            }
        }
    }
}
