/*
 * Records low-memory warnings by logging them and raising a public flag; nothing here ever clears
 * it.
 */
using System;
using UnityEngine;
using TalviNia;


public class MemoryManager : Singleton<MemoryManager>
{
    public bool isLowMemoryWarningMessage;

    public void ReceivedMemoryWarning(string message)
    {
        Debug.Log("Memory Manager RECEIVED LOW MEMORY WARNING!");
        isLowMemoryWarningMessage = true;
    }
}
