/*
 * Contract for reporting a task's message and progress and polling cancellation.
 */
using System;

namespace dotNETUtils
{
    public interface TaskMonitor
    {
        void SetMessage(string text);
        void UpdateProgress(Int64 done, Int64 total);
        bool IsCanceled();
        void SetCancelEnabled(bool enabled);
    }
}
