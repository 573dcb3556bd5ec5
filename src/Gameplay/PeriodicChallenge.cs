/*
 * Describes a time-boxed challenge whose start and end are strings parsed against a stored format.
 * Elapsed and remaining time are measured from a current time that callers push in. Validate must
 * run first: it checks that both strings parse and that subclass requirements hold, and its result
 * gates IsActive and IsActiveLocal. Those two methods also store the time they were given, so the
 * Active and Remaining properties read afterward are measured from that moment. Subclasses supply
 * map loading, game data, leaderboard naming and score ranking.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using SelviNia.Configs;
using Connectivity = SelviNia.Connection.Connectivity;
using SelviNia.UI;
using UnityEngine;
using MyBox;

namespace SelviNia.Gameplay
{
    [Serializable]
    public abstract class PeriodicChallenge
    {
        public string Name => name;
        public string ID => id;
        public int Number 
        { 
            get => number; 
            set => number = value;
        }
        public int ScoreLimit => scoreLimit;
        public Sprite Screenshot => screenshot;
        /// <summary>
        /// Start and end are parsed again on every access, so an unparsable string throws each time
        /// it is read.
        /// </summary>
        public DateTime StartDateTime => GetStartDateTime();
        public DateTime CurrentDateTime
        {
            get => currentDateTime;
            set => currentDateTime = value;
        }
        public DateTime EndDateTime => GetEndDateTime(); 
        /// <summary>
        /// Each finer unit adds its own TimeSpan component to the coarser total, and the Remaining
        /// properties work the same way: for 2 days 3 h 4 min 5 s remaining, RemainingHours is 51,
        /// RemainingMinutes 3064 and RemainingSeconds 183845. All of them read currentDateTime,
        /// which stays default until it is set.
        /// </summary>
        public int ActiveDays => (GetCurrentDateTime() - GetStartDateTime()).Days; 
        public int ActiveHours => ActiveDays * 24 + (GetCurrentDateTime() - GetStartDateTime()).Hours; 
        public int ActiveMinutes => ActiveHours * 60 + (GetCurrentDateTime() - GetStartDateTime()).Minutes; 
        public int ActiveSeconds => ActiveMinutes * 60 + (GetCurrentDateTime() - GetStartDateTime()).Seconds; 
        public TimeSpan ActiveTimeSpan => GetCurrentDateTime() - GetStartDateTime(); 
        public int RemainingDays => (GetEndDateTime() - GetCurrentDateTime()).Days; 
        public int RemainingHours => RemainingDays * 24 + (GetEndDateTime() - GetCurrentDateTime()).Hours; 
        public int RemainingMinutes => RemainingHours * 60 + (GetEndDateTime() - GetCurrentDateTime()).Minutes; 
        public int RemainingSeconds => RemainingMinutes * 60 + (GetEndDateTime() - GetCurrentDateTime()).Seconds; 
        public TimeSpan RemainingTimeSpan => GetEndDateTime() - GetCurrentDateTime();
        public string RemainingTime
        {
            get 
            { 
                // Only the Hours component is shown and whole days are dropped, so 2 days 3 h 4
                // min 5 s becomes 03:04:05.
                TimeSpan timeSpan = RemainingTimeSpan; 
                return FormatTime(timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds); 
            }
        }
        public string FullRemainingTime
        {
            get
            { 
                TimeSpan timeSpan = RemainingTimeSpan; 
                // Days are folded into the hour field, so the same span becomes 51:04:05.
                return FormatTime(timeSpan.Days * 24 + timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }
        }

        //--- Internal Data --------------------------------------------------

        [Header("Internal Data")]
        [SerializeField, ReadOnly] private string name = string.Empty;
        [SerializeField, ReadOnly] private string id = string.Empty;
        [SerializeField, ReadOnly] protected int number = 1;

        //--- Date Time --------------------------------------------------

        [Header("Date Time")]
        [SerializeField] protected string startDateTime = "2023-10-27 00-00-00";
        [SerializeField] private string endDateTime = "2023-10-31 23-59-59";
        /// <summary>
        /// Both date strings must match this pattern exactly, including the hyphens between time
        /// parts, or parsing throws.
        /// </summary>
        [SerializeField, ReadOnly] private string format = "yyyy-MM-dd HH-mm-ss";

        //--- Leaderboard --------------------------------------------------

        [Header("Leaderboard")]
        [SerializeField, ReadOnly] private string leaderboardName = string.Empty;
        [SerializeField] private int scoreLimit = 100000;

        //--- Visualisation --------------------------------------------------

        [Header("Visualisation")]
        [SerializeField] private Sprite screenshot = null;

        //--- Data ---------------------------------------------------------

        [SerializeField, ReadOnly] private bool isValid = false;

        //--- Runtime Data ---------------------------------------------------
        
        private DateTime currentDateTime = default;

        //--- Constructor ----------------------------------------------------

        public abstract void LoadMap();
        public abstract GameData GetGameData();

        public virtual void SetInitialData(int number)
        {
            // Each call issues a fresh GUID, so reinitializing gives the challenge a new ID and it
            // no longer matches scores saved under the old one.
            id = Guid.NewGuid().ToString();
            this.number = number;

            startDateTime = "2023-10-27 00-00-00";
            endDateTime = "2023-10-31 23-59-59";

            format = "yyyy-MM-dd HH-mm-ss";

            scoreLimit = 100000;

            screenshot = null;
        }

        public void Validate()
        {
            try
            {
                // The results are discarded, because these calls only test that both strings
                // parse; a failure throws into the catch below.
                GetStartDateTime();
                GetEndDateTime();

                InternalValidation();

                isValid = true;   
            }
            catch
            {
                // Any exception, whether from parsing or from InternalValidation, marks the
                // challenge invalid without propagating.
                isValid = false;
            }

        }

        protected virtual void InternalValidation()
        {
            // The base requirement is an assigned screenshot; overrides add their own checks and
            // throw to fail.
            if (screenshot == null)
                throw new Exception();
        }

        public void UpdateName()
        {
            // The name is built from the raw end string as stored, not from a reparsed date.
            name = GetLeaderboardName() + " - " + endDateTime;
            leaderboardName = GetLeaderboardName();
        }

        public void SetCurrentDateTime(DateTime currentDateTime)
        {
            this.currentDateTime = currentDateTime;
        }

        public bool IsActive(DateTime currentDateTime)
        {    
            if (isValid == false)
                return false;

            // Storing the given time here is a side effect, because later reads of the Remaining
            // and Active properties use it.
            SetCurrentDateTime(currentDateTime);

            DateTime start = GetStartDateTime();
            DateTime end = GetEndDateTime();
            DateTime current = GetCurrentDateTime();

            return IsInRange(ref start, ref end, ref current);
        }

        public bool IsActiveLocal()
        {
            if (isValid == false)
                return false;

            // This uses the device's local clock, while IsActive takes the time from its caller.
            SetCurrentDateTime(DateTime.Now);

            DateTime start = GetStartDateTime();
            DateTime end = GetEndDateTime();
            DateTime current = GetCurrentDateTime();

            return IsInRange(ref start, ref end, ref current);
        }

        public virtual string GetLeaderboardName()
        {
            return "Periodic #" + Number;
        }

        //--- Get Data ---------------------------------------------------

        private DateTime GetStartDateTime()
        {
            return DateTime.ParseExact(startDateTime, format, CultureInfo.InvariantCulture);
        }

        private DateTime GetEndDateTime()
        {
            return DateTime.ParseExact(endDateTime, format, CultureInfo.InvariantCulture);
        }

        private DateTime GetCurrentDateTime()
        {
            return currentDateTime;
        }

        //--- Internet ---------------------------------------------------

        public async Task<bool> IsInRangeOnline()
        {
            // This skips the isValid check, so an unparsable date string throws here instead of
            // returning false.
            return await Connectivity.IsWithinTimeRange(StartDateTime, EndDateTime);
        }

        //--- Misc ---------------------------------------------------

        protected bool IsInRange(ref DateTime startDateTime, ref DateTime endDateTime, ref DateTime currentDateTime)
        {
            return currentDateTime.InRangeInclusive(startDateTime, endDateTime);
        }

        protected string FormatTime(int hours, int minutes, int seconds)
        {
            // Single digits get a leading zero, so 7 gives 07, while 51 or 120 are kept as they
            // are.
            string hoursString = hours < 10 ? "0" + hours : hours.ToString();
            string minutesString = minutes < 10 ? "0" + minutes : minutes.ToString();
            string secondsString = seconds < 10 ? "0" + seconds : seconds.ToString();

            return hoursString + ":" + minutesString + ":" + secondsString;
        }

        public virtual MapRanking GetMapRanking(int score)
        {
            // Base challenges have no ranking table; WeeklyChallenge overrides this with
            // thresholds from its challenge file.
            return MapRanking.None;
        }
    }
}
