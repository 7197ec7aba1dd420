/*
 * Keeps one process-wide elapsed-time timer for the active patient visit. It mirrors the timer's
 * status and start time in the visit repository and pushes formatted elapsed text and visibility
 * to listeners through three separate change events. Callers reach the single instance through
 * GetInstance and begin with StartTimer, which reads the visit's stored status and then starts a
 * new run, resumes from the stored start time, or stops. On each tick, the System.Timers.Timer
 * handler recomputes elapsed time from timerStartTime and stops once it reaches 20 minutes. The
 * public calls and the tick handler share the currentVisitID, currentPatientID and timerStartTime
 * fields.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Timers;
using Dorvetec.Trinethra.Repositories.Db;

using System.Linq;

namespace Dorvetec.Trinethra.AdditionalFeatures
{
    public sealed class ActiveTimer : Dorvetec.Trinethra.Base.BaseViewModel
    {
        /// <summary>
        /// Lock object that guards creation of the single instance in GetInstance.
        /// </summary>
        private static readonly object Instancelock = new object();
        private static ActiveTimer instance = null;

        private const int TICK_INTERVAL_MS = 1000;

        VisitRepository visitRepo = new VisitRepository();
        PatientRepository patientRepo = new PatientRepository();

        /// <summary>
        /// The numeric values INIT=0, RUNNING=1 and STOPPED=2 are what the int casts below write to
        /// and compare against the repository's status codes.
        /// </summary>
        public enum TimerState
        {
            INIT,
            RUNNING,
            STOPPED
        }

        private bool timerVisibility;
        private string timerLabelVal;
        private string timerImageLabelVal;
        private string activePatientMRN;
        private string activePatientName;
        private TimerState activeTimerState;
        private int currentVisitID;

        /// <summary>
        /// Private so that instances come only from GetInstance; the timer is built and its tick
        /// handler attached here.
        /// </summary>
        private ActiveTimer()
        {
            InitTimer();
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists. The
        /// inner test stops two threads that both passed the outer test from each building an
        /// instance.
        /// </summary>
        public static ActiveTimer GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (Instancelock)
                    {
                        if (instance == null)
                            instance = new ActiveTimer();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Each of these three setters raises its own event rather than a shared PropertyChanged,
        /// so a listener must subscribe to the matching event for each value.
        /// </summary>
        public bool TimerVisibility
        {
            get
            {
                return timerVisibility;
            }
            set
            {
                timerVisibility = value;
                RaisePropertyChangedTimerInfoLabelVisibility("TimerVisibility");
            }
        }

        public string TimerLabelVal
        {
            get
            {
                return timerLabelVal;
            }
            set
            {
                timerLabelVal = value;
                RaisePropertyChangedTimerLabel("TimerLabelVal");
            }
        }

        public string TimerImageLabelVal
        {
            get
            {
                return timerImageLabelVal;
            }
            set
            {
                timerImageLabelVal = value;
                RaisePropertyChangedTimerImageLabel("TimerImageLabelVal");
            }
        }

        public string ActivePatientMRN
        {
            get
            {
                return activePatientMRN;
            }
            set
            {
                activePatientMRN = value;
            }
        }

        public string ActivePatientName
        {
            get
            {
                return activePatientName;
            }
            set
            {
                activePatientName = value;
            }
        }


        public TimerState ActiveTimerState
        {
            get
            {
                return activeTimerState;
            }
            set
            {
                activeTimerState = value;
            }

        }

        public int CurrentVisitID
        {
            get
            {
                return currentVisitID;
            }
            set
            {
                currentVisitID = value;
            }

        }

        private System.Timers.Timer activeTimer;
        /// <summary>
        /// Kept so the tick handler, which has no patient parameter of its own, can pass the
        /// patient to StopTimer.
        /// </summary>
        private int currentPatientID;
        private DateTime timerStartTime;
        private TimeSpan TimerDurationElapsed;
        /// <summary>
        /// Upper bound in minutes; ContinueTimer refuses to resume past it, and the tick handler
        /// stops the timer on reaching it.
        /// </summary>
        private const int TIME_OUT_DURATION_MIN = 20;

        /// <summary>
        /// Records the patient and visit and shows the timer before consulting the stored status,
        /// so even a call that ends in StopTimer first sets these fields. Returns the resulting
        /// state as an int.
        /// </summary>
        public int StartTimer(int patientID, int visitID, string patientName, string MRN)
        {
            currentPatientID = patientID;
            ActivePatientMRN = MRN;
            ActivePatientName = patientName;
            CurrentVisitID = visitID;
            TimerVisibility = true;

            int timerStatus = CheckForActiveTimerStatusForVisit(visitID); ;

            switch (timerStatus)
            {
                case (int)TimerState.RUNNING: //Continue
                    return ContinueTimer(patientID, visitID);
                case (int)TimerState.STOPPED:
                    return StopTimer(patientID, visitID);
                // Any other stored value, including INIT, starts a new run: the timer starts and
                // RUNNING is persisted. The start time persisted is the one taken after the status
                // update.
                default:

                    timerStartTime = DateTime.Now;
                    activeTimer.Start();
                    ActiveTimerState = TimerState.RUNNING;
                    visitRepo.UpdateVisitTimerStatus(currentVisitID, (int)ActiveTimerState);

                    timerStartTime = DateTime.Now;
                    visitRepo.UpdateVisitTimerStartTime(currentVisitID, timerStartTime);

                    return (int)ActiveTimerState;
            }
        }

        private int ContinueTimer(int patientID, int visitID)
        {
            // Resumes from the persisted start time so elapsed time counts from the original
            // start. For example, a start 5 minutes ago gives 5 minutes, under 20, so the timer
            // restarts; a start 25 minutes ago, or a future start time giving a negative span,
            // goes to StopTimer.
            timerStartTime = GetTimerStartTimeForVisit(visitID);
            DateTime timeNow = DateTime.Now;
            TimeSpan everything = timeNow - timerStartTime;

            if ((everything.TotalMinutes < TIME_OUT_DURATION_MIN) && (everything >= TimeSpan.Zero) &&
                (everything.Days < 1))
            {
                activeTimer.Start();
                ActiveTimerState = TimerState.RUNNING;
                return (int)ActiveTimerState;
            }
            else
                return StopTimer(patientID, visitID);
        }

        /// <summary>
        /// The status is written for currentVisitID, set by StartTimer; the arguments are not read.
        /// Labels are reset to placeholder text and visibility set to false, each raising its own
        /// event.
        /// </summary>
        public int StopTimer(int patientID, int visitID)
        {
            activeTimer.Stop();
            ActiveTimerState = TimerState.STOPPED;
            visitRepo.UpdateVisitTimerStatus(currentVisitID, (int)ActiveTimerState);
            TimerLabelVal = "XX:XX";
            TimerImageLabelVal = "XX:XX.XXX";

            TimerVisibility = false;

            return (int)ActiveTimerState;
        }

        private void InitTimer()
        {
            // Elapsed fires on a thread-pool thread, so the change events raised from the tick
            // handler reach listeners off the UI thread.
            activeTimer = new System.Timers.Timer();
            activeTimer.Elapsed += ActiveTimer_Elapsed;

            // INIT is only the in-memory starting state; nothing is written to the repository
            // here.
            ActiveTimerState = TimerState.INIT;
        }

        private void ActiveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            // Builds a DateTime from the span's ticks to reuse DateTime formatting; 75.5 seconds
            // gives "01:15" and "01:15.500". Minutes would wrap at 60, but the 20-minute stop
            // comes first.
            TimerDurationElapsed = DateTime.Now - timerStartTime;
            String timerString = new DateTime(TimerDurationElapsed.Ticks).ToString("mm:ss");
            String detailedTimerStr = new DateTime(TimerDurationElapsed.Ticks).ToString("mm:ss.fff");

            // After StopTimer the labels are set again to the same placeholders below, so
            // listeners receive the reset twice, once from StopTimer and once here.
            if ((TimerDurationElapsed.TotalMinutes >= TIME_OUT_DURATION_MIN) || (ActiveTimerState == TimerState.STOPPED))
            {
                StopTimer(currentPatientID, currentVisitID);
                timerString = "XX:XX";
                detailedTimerStr = "XX:XX.XXX";
            }

            TimerLabelVal = timerString;
            TimerImageLabelVal = detailedTimerStr;
        }

        public event PropertyChangedEventHandler PropertyChangedTimerLabel;

        /// <summary>
        /// Copies the delegate to a local before the null test so an unsubscribe on another thread
        /// between the test and the call cannot leave it null.
        /// </summary>
        void RaisePropertyChangedTimerLabel(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChangedTimerLabel;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChangedTimerImageLabel;

        void RaisePropertyChangedTimerImageLabel(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChangedTimerImageLabel;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChangedTimerInfoLabelVisibility;

        void RaisePropertyChangedTimerInfoLabelVisibility(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChangedTimerInfoLabelVisibility;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// True only when the repository reports RUNNING (1) for the patient; INIT, STOPPED or any
        /// other code gives false.
        /// </summary>
        public bool CheckForActiveTimerStatusForPatient(int patientID)
        {
            bool timerStatus = false;
            if (patientRepo.GetVisitTimerStatusForPatient(patientID) == (int)TimerState.RUNNING)
                timerStatus = true;

            return timerStatus; ;
        }
        public int CheckForActiveTimerStatusForVisit(int visitID)
        {
            return visitRepo.GetVisitTimerStatus(visitID);
        }

        public System.DateTime GetTimerStartTimeForVisit(int visitID)
        {
            return visitRepo.GetVisitTimerStartTime(visitID);
        }

        /// <summary>
        /// Returns the first visit ID the repository lists as having an active timer, or -1 when
        /// that list is null or empty.
        /// </summary>
        public int CheckForActiveTimersForAllPatients()
        {
            List<int> visitsForActiveTimers = visitRepo.GetActiveTimerStatusForAllPatients();

            if ((visitsForActiveTimers != null) && (visitsForActiveTimers.Count > 0))
                return visitsForActiveTimers.First();

            return -1;
        }

    }
}
