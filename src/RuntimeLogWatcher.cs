/*
 * Holds a bounded list of parsed log entries, along with notice and open or closed state for a log
 * viewer. Insert appends each entry and drops the oldest once 1000 are stored. When the entry is a
 * notice, Insert also scrolls to the end and records when the notice started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class RuntimeLogWatcher : MonoBehaviour {

    private bool show = false;
    private bool showNotice = false;
    private bool captureLog = true;
    private float noticeLastLog = 0f;

    private GUIStyle background = null, warning, error = null;

    private Vector2 scroll;
    private List<LogEntry> logs = new List<LogEntry>();
    private int viewlog = -1;

    private int viewlog_max_entries = 1000;
    private float noticeTimeToLive = 4f;
    private float padding = 20f;
    private bool gui_init = false;

    public class LogEntry {
        public string message { get; private set; }
        public string origin { get; private set; }
        public string stack { get; private set; }
        public LogType type { get; private set; }

        /// <summary>
        /// Drops the first line of the stack trace and takes the next line as the origin. For
        /// example, "A\nB\nC" gives stack "B\nC" and origin "B". With no newline, IndexOf returns
        /// -1, so the whole string is kept.
        /// </summary>
        public LogEntry(string c, string s, LogType t) {
            this.message = c;
            this.stack = s;
            this.type = t;
            this.stack = stack.Substring(stack.IndexOf("\n") + 1);
            int originEnd = stack.IndexOf("\n");
            this.origin = originEnd >= 0 ? stack.Substring(0, originEnd) : stack;
        }
    }

    public void Insert(LogEntry entry, bool notice) {
        // Removing from the front keeps the list at 1000 entries or fewer, oldest first.
        if(logs.Count + 1 > viewlog_max_entries) {
            logs.RemoveAt(0);
        }
        logs.Add(entry);

        if(notice) {
            // A y offset of float.MaxValue scrolls the view to the newest entry.
            scroll = new Vector2(0f, float.MaxValue);
            noticeLastLog = Time.time;
            showNotice = true;
        }
    }

    public void Open() {
        show = true;
    }

    public void Close() {
        show = false;
        // Closing also clears the selected entry, where -1 means none.
        viewlog = -1;
    }
}
