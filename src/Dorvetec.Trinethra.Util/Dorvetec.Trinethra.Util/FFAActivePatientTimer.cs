/*
 * Runs an elapsed-time clock for one patient and visit. It ticks every 100 ms, reports the time
 * through callbacks and ends itself after 20 minutes. The start time is kept in an ini-style text
 * file named after the patient and visit, so starting again for the same pair resumes from the
 * stored time instead of zero. Callers must assign TimeElapsed, TimeElapsedDisplayActivePatient
 * and TimerMaxDurationElapsed before starting, because every tick invokes them without a null
 * check. The clock ends either on a tick that sees the limit or a STOPPED state, which also
 * deletes the file, or through StopTimers.
 */
using Dorvetec.Trinethra.Loging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;


namespace Dorvetec.Trinethra.Util
{
    public class FFAActivePatientTimer
    {
        public DateTime startTime;
        private Timer timer;
        public TimeSpan TimerDurationElapsed;
        /// <summary>
        /// Compared against TotalMinutes, so the clock ends on the first tick at or past 20:00.
        /// </summary>
        private const int TIME_OUT_DURATION_MIN = 20;
        public string timeToDisp;
        private bool timerStatus = false;
        /// <summary>
        /// Public field: setting it to STOPPED from outside makes the next tick stop the timer and
        /// also raise TimerMaxDurationElapsed.
        /// </summary>
        public TimerState CurrentTimerstate = TimerState.INIT;
        /// <summary>
        /// Static, so the values read from a file by any instance are shared by every instance.
        /// </summary>
        static Dictionary<string, string> getCurrentValues;
        string timerfilepath = "FFATimerValues";
        public int PatientID { get; set; }
        public DateTime CurrentTime { get; set; }
        public string VisitID { get; set; }
        public string MRN { get; set; }
        public Action<string, string> TimeElapsed;
        public static Action<string, string, string> TimeElapsedDisplayActivePatient;
        public static Action<string, string> TimerMaxDurationElapsed;

        public FFAActivePatientTimer(string PatientId, string VisitId)
        {
            VisitID = VisitId;
            MRN = PatientId;
            timer = new Timer();
            // Milliseconds. With no synchronizing object set, the Elapsed handler runs on a
            // thread-pool thread, not the UI thread.
            timer.Interval = 100;
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            CurrentTimerstate = TimerState.INIT;

        }
        /// <summary>
        /// Only stores the flag; none of this class's methods set or read it.
        /// </summary>
        public bool IsTimerStarted
        {
            get
            {
                return timerStatus;
            }
            set
            {
                timerStatus = value;
            }
        }

        public void StartClickEve(DateTime dt)
        {
            try
            {
                // Relative path, so the file goes in the process's current directory; for MRN "P1"
                // and visit "V2" the name is FFATimerValues_P1_V2.ini.
                timerfilepath = $"{"FFATimerValues"}_{MRN}_{VisitID}.ini";
                if (System.IO.File.Exists(timerfilepath) == false)
                {
                    System.IO.File.Create(timerfilepath).Close();

                    WritePrivateProfileString("PatMRN", "PatMRN", MRN, timerfilepath);
                    WritePrivateProfileString("PatVisitID", "PatVisitID", VisitID, timerfilepath);
                    // Written in the current culture's date format and later read back by
                    // DateTime.Parse, so both steps must run under the same culture.
                    WritePrivateProfileString("StartTime", "StartTime", dt.ToString(), timerfilepath);
                    CurrentTimerstate = TimerState.RUNNING;
                    WritePrivateProfileString("TimerState", "TimerState", CurrentTimerstate.ToString(), timerfilepath);

                    startTime = dt;
                    timer.Start();

                }
                else
                {
                    // Resume path: the clock continues from the stored start, so a file written 5
                    // minutes earlier shows 05:00 on the first tick. A read or parse failure is
                    // logged by the catch below, and the timer is then not started.
                    getCurrentValues = GetPrivateProfileString(timerfilepath);
                    DateTime time = DateTime.Parse(getCurrentValues["StartTime"]);
                    startTime = time;
                    timer.Start();
                    CurrentTimerstate = TimerState.RUNNING;

                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Example: 75.5 s after startTime, timeToDisp is "01:15" and the log form is "01:15.500".
        /// Wrapping the span in a DateTime means minutes would restart after 59, which the
        /// 20-minute limit prevents.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TimerDurationElapsed = DateTime.Now - startTime;
            timeToDisp = new DateTime(TimerDurationElapsed.Ticks).ToString("mm:ss");
            string timeToDispLog = new DateTime(TimerDurationElapsed.Ticks).ToString("mm:ss.fff");
            TimeElapsed(timeToDisp, timeToDispLog);

            TimeElapsedDisplayActivePatient(MRN, VisitID, timeToDisp);

            if (CurrentTimerstate == TimerState.STOPPED || TimerDurationElapsed.TotalMinutes >= TIME_OUT_DURATION_MIN)
            {
                timer.Stop();
                timer.Close();
                CurrentTimerstate = TimerState.STOPPED;
                File.Delete(timerfilepath);
                // Timmer max timer elapsed show end exam
                TimerMaxDurationElapsed(MRN, VisitID);

            }

        }

        /// <summary>
        /// Clears the active-patient display by sending an empty time, then removes the file so a
        /// later start begins from zero, and closes the timer. Unlike the timeout path, it leaves
        /// CurrentTimerstate unchanged and does not raise TimerMaxDurationElapsed.
        /// </summary>
        public void StopTimers()
        {
            if (timer != null)
            {
                TimeElapsedDisplayActivePatient(MRN, VisitID, string.Empty);
                if (File.Exists(timerfilepath))
                {
                    File.Delete(timerfilepath);
                }
                timer.Stop();
                timer.Close();
            }
        }

        /// <summary>
        /// Appends one section header and one key line on each call, so the four calls in
        /// StartClickEve leave four sections of one key each. Write errors are logged and
        /// swallowed.
        /// </summary>
        private void WritePrivateProfileString(string section, string key, string val, string filePath)
        {
            try
            {
                StreamWriter _writer = new StreamWriter(filePath, true);
                _writer.WriteLine("[" + section + "]");
                _writer.WriteLine(key + "=" + val);
                _writer.Flush();
                _writer.Close();
                _writer.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Section headers are ignored. Each line containing '=' becomes a key and value: the text
        /// before the first '=' and the text up to any second '='. A repeated key makes Add throw,
        /// and a missing file throws from the StreamReader constructor.
        /// </summary>
        public static Dictionary<string, string> GetPrivateProfileString(string filePath)
        {
            Dictionary<string, string> Dictionary_values = new Dictionary<string, string>();
            StreamReader _reader = new StreamReader(filePath);
            string s = "";
            while ((s = _reader.ReadLine()) != null)
            {
                if (s.Contains('='))
                {
                    string[] rows = s.Split('=');
                    Dictionary_values.Add(rows[0], rows[1]);
                }
            }
            _reader.Close();
            _reader.Dispose();
            return Dictionary_values;

        }
    }
}
