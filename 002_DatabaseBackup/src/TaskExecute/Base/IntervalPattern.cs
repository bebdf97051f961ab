/*
 * Parses a schedule string and computes the next moment a backup job should run. The string is
 * split on "[*1sp1*]" into a start time, an optional interval part and an optional advanced part.
 * IntervalStrategy splits the interval part further on "[*2sp2*]" into a numeric type code and its
 * arguments, and list-based types split their argument on "[*3sp3*]" into day numbers. NextTime
 * caches a result and recomputes it through NextExecuteTime once that moment has passed.
 * NextExecuteTime dispatches on the interval type to day, week or month arithmetic that keeps
 * RunTime's time of day.
 */
using System;
using System.Collections.Generic;

namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// 时间周期过滤器
    /// </summary>
    public class IntervalPattern
    {
        /// <summary>
        /// Serves two purposes: it is the answer while it is still in the future, and its date is
        /// day zero for the day-interval counting.
        /// </summary>
        private DateTime _runTime;//最初执行时间
        private IntervalStrategy _intervalStrategy;
        private AdvancedStrategy _advancedStrategy;
        /// <summary>
        /// NextExecuteTime raises this to RunTime when it is earlier, but never reads it when
        /// computing a result.
        /// </summary>
        private DateTime lastTime;//上次执行时间
        private DateTime nextTime;//下次执行时间

        public DateTime LastTime
        {
            get { return lastTime; }
            set { lastTime = value; }
        }

        /// <summary>
        /// The cached value starts as DateTime.MinValue, so the first read always computes. A
        /// result that is already in the past, such as a SpecialTime that has gone by, is
        /// recomputed on every read.
        /// </summary>
        public DateTime NextTime
        {
            get
            {
                if (nextTime < DateTime.Now)
                {
                    nextTime = NextExecuteTime();
                }
                return nextTime;
            }
            set { nextTime = value; }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="intervalPattern"></param>
        public IntervalPattern(string intervalPattern)
        {
            // A null or empty pattern throws ArgumentNullException without a parameter name.
            if (string.IsNullOrEmpty(intervalPattern))
                throw new ArgumentNullException();
            // StringSplitOptions.None keeps empty segments, so the parts keep their positions. An
            // empty interval segment reaches IntervalStrategy, which then throws.
            string[] args = intervalPattern.Split(new string[] { "[*1sp1*]" },StringSplitOptions.None);
            // Convert.ToDateTime parses with the current culture and throws FormatException on
            // text it cannot read.
            _runTime = Convert.ToDateTime(args[0]);
            // With no interval segment, _intervalStrategy stays null, and NextExecuteTime returns
            // DateTime.MinValue once RunTime has passed.
            if(args.Length>1)
            _intervalStrategy = new IntervalStrategy(args[1]);
            if(args.Length>2)
            _advancedStrategy = new AdvancedStrategy(args[2]);
        }

        #region 属性
        /// <summary>
        /// 高级策略过滤
        /// </summary>
        public AdvancedStrategy AdvancedStrategy
        {
            get { return _advancedStrategy; }
            set { _advancedStrategy = value; }
        }

        /// <summary>
        /// 时间周期过滤
        /// </summary>
        public IntervalStrategy IntervalStrategy
        {
            get { return _intervalStrategy; }
            set { _intervalStrategy = value; }
        }
        
        /// <summary>
        /// 初始执行时间
        /// </summary>
        public DateTime RunTime
        {
            get { return _runTime; }
            set { _runTime = value; }
        }
        #endregion

        #region 方法

        /// <summary>
        /// 计算下一个符合要求的执行时间
        /// </summary>
        /// <returns></returns>
        internal DateTime NextExecuteTime()
        {
            // One snapshot of the clock is used for every comparison, so all branches agree on
            // what "now" is within a call.
            DateTime dateTime = DateTime.Now;
            if (_runTime > dateTime)
                return _runTime;
            else
            {
                if (lastTime < _runTime) lastTime = _runTime;
                // Every schedule type but SpecialTime fires at RunTime's time of day.
                TimeSpan timeSpan = _runTime.TimeOfDay;//计划任务在一天的执行时间戳
                // DateTime(0) is DateTime.MinValue. It comes back unchanged when no branch assigns
                // a value: no strategy, a RealTime interval of zero or less, or a type the inner
                // switch does not list.
                DateTime nextDateTime = new DateTime(0);

                if (_intervalStrategy != null)
                {
                    IntervalType intervalType = _intervalStrategy.IntervalType;
                    switch (intervalType)
                    {
                        case IntervalType.RealTime:
                            // The full-backup interval is a cycle in days counted from RunTime's
                            // date. Example: with interval 3, today is 5 days after that date, so
                            // mod = 5 % 3 = 2 and the run is 3 - 2 = 1 day ahead at RunTime's time
                            // of day.
                            int tInterval = _intervalStrategy.FullBaKInverval;
                            if (tInterval > 0)
                            {
                                TimeSpan tsInterval = new TimeSpan(tInterval, 0, 0, 0);
                                TimeSpan sub = dateTime.Date - _runTime.Date;
                                int mod = sub.Days % tInterval;
                                // The run is today only on a cycle day whose run time has not yet
                                // come. Example: interval 3, day 6 gives mod 0, so before the time
                                // it runs today; after the time it moves 3 days ahead.
                                if (mod == 0 && dateTime.TimeOfDay < timeSpan)
                                    nextDateTime = dateTime.Date.AddMilliseconds(timeSpan.TotalMilliseconds);
                                else
                                    nextDateTime = dateTime.Date.AddDays(tInterval - mod).AddMilliseconds(timeSpan.TotalMilliseconds);
                            }
                            break;
                        case IntervalType.SpecialTime:
                            // The fixed moment is returned as stored, even if it has already
                            // passed.
                            nextDateTime = _intervalStrategy.SpecialRunTime;
                            break;
                        default:
                            // Day, Week and Month all need the list from the interval string's
                            // second segment.
                            if (_intervalStrategy.SpecificRunTime == null)
                                throw new Exception("备份周期格式有误");
                            string[] strs = _intervalStrategy.SpecificRunTime;
                            // A non-numeric entry makes Convert.ToInt32 throw FormatException. An
                            // empty list makes every branch below fail when it reads the first
                            // element.
                            int[] ints = Array.ConvertAll(strs, delegate(string input)
                                {
                                    return Convert.ToInt32(input);
                                });

                            // Ascending order makes ints[0] the smallest value. The month lookup
                            // depends on this to find the first listed day after today.
                            Array.Sort(ints);

                            switch (intervalType)
                            {
                                case IntervalType.Day:
                                    // Only the smallest listed value is used, as a day interval,
                                    // with the same arithmetic as RealTime; a zero throws
                                    // DivideByZeroException. Example: interval 2, today 4 days
                                    // after RunTime's date gives dayMod 0, so the run is today if
                                    // before the time, otherwise 2 days ahead.
                                    TimeSpan daySub = dateTime.Date - _runTime.Date;
                                    int dayMod = daySub.Days % ints[0];
                                    if (dayMod == 0 && dateTime.TimeOfDay < timeSpan)
                                        nextDateTime = dateTime.Date.AddMilliseconds(timeSpan.TotalMilliseconds);
                                    else
                                        nextDateTime = dateTime.Date.AddDays(ints[0] - dayMod).AddMilliseconds(timeSpan.TotalMilliseconds);
                                    break;
                                case IntervalType.Week:
                                    // The raw strings are passed on because CalcNextTime maps them
                                    // to weekday numbers itself.
                                    nextDateTime = CalcNextTime(dateTime, strs);
                                    break;
                                case IntervalType.Month:
                                    // For Month the list holds days of the month, and this finds
                                    // whether today is one of them.
                                    int currentDay = dateTime.Day;//今天处于本月的第几天
                                    int index = Array.IndexOf(ints, currentDay);
                                    if (index == -1)
                                    {
                                        nextDateTime = NextTimeByMonth(dateTime, currentDay, ints);
                                    }
                                    else
                                    {
                                        // A listed day whose run time has passed moves on to a
                                        // later listed day. At or before the run time, it runs
                                        // today.
                                        if (dateTime.TimeOfDay > _runTime.TimeOfDay)
                                        {
                                            if (index == ints.Length - 1)
                                            {
                                                nextDateTime = NextTimeByMonth(dateTime, currentDay, ints);
                                            }
                                            else
                                            {
                                                // A listed day past the end of the month, such as
                                                // 31 in April, clamps to the month's last day.
                                                nextDateTime = NextTimeByMonth(dateTime, currentDay, ints);
                                            }
                                        }
                                        else
                                            nextDateTime = dateTime.Date + _runTime.TimeOfDay;
                                    }
                                    break;
                            }
                            break;
                    }
                }
                return nextDateTime;
            }
        }

        /// <summary>
        /// Picks the first listed day after day within the current month, or else the smallest
        /// listed day of the next month, always at RunTime's time of day. Example: list {5, 20},
        /// today 25: no larger day exists, so the result is the 5th of next month.
        /// </summary>
        private DateTime NextTimeByMonth(DateTime dateTime, int day, int[] ints)
        {
            DateTime nextDateTime;
            int temp = Array.FindIndex(ints, delegate(int num)
            {
                if (num > day)
                    return true;
                else
                    return false;
            });

            if (temp >= 0)
            {
                int daysMonth = DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
                // Example: list {5, 31} on the 20th of a 30-day month: 31 is the next day but is
                // past the month's end, so the 30th is used.
                if (ints[temp] > daysMonth)
                    nextDateTime = new DateTime(dateTime.Year, dateTime.Month, daysMonth) + _runTime.TimeOfDay;
                else
                    nextDateTime = dateTime.AddDays(ints[temp] - day).Date + _runTime.TimeOfDay;
            }
            else
            {
                // AddMonths keeps the result inside the next month even from the 31st. A smallest
                // listed day too large for that month is clamped to its last day, e.g. 31 becomes
                // 30.
                DateTime next = dateTime.AddMonths(1).Date;
                int nextDay = Math.Min(ints[0], DateTime.DaysInMonth(next.Year, next.Month));
                nextDateTime = new DateTime(next.Year, next.Month, nextDay) + _runTime.TimeOfDay;
            }
            return nextDateTime;
        }

        [Obsolete]
        private bool CalcNextTime(DateTime dateTime, string[] interval, out DateTime nextDateTime)
        {

            nextDateTime = new DateTime();
            List<int> dayOfWeeks = new List<int>();
            foreach (string it in interval)
            {
                switch (it)
                {
                    case "1":
                        dayOfWeeks.Add((int)DayOfWeek.Monday);
                        break;
                    case "2":
                        dayOfWeeks.Add((int)DayOfWeek.Tuesday);
                        break;
                    case "3":
                        dayOfWeeks.Add((int)DayOfWeek.Wednesday);
                        break;
                    case "4":
                        dayOfWeeks.Add((int)DayOfWeek.Thursday);
                        break;
                    case "5":
                        dayOfWeeks.Add((int)DayOfWeek.Friday);
                        break;
                    case "6":
                        dayOfWeeks.Add((int)DayOfWeek.Saturday);
                        break;
                    case "0":
                        dayOfWeeks.Add((int)DayOfWeek.Sunday);
                        break;
                }
            }
            dayOfWeeks.Sort();
            int currentday = (int)dateTime.DayOfWeek;
            int index = 0;

            bool isSuccess = false;

            for (int i = currentday; i <= 6; i++)
            {
                foreach (int it in dayOfWeeks)
                {
                    if (i == it)
                    {
                        if (i == currentday &&
                            dateTime.TimeOfDay > _runTime.TimeOfDay)
                        {
                            continue;
                        }
                        isSuccess = true;
                        break;
                    }
                }
                if (isSuccess)
                {
                    break;
                }
                index++;
            }

            if (!isSuccess)
            {
                for (int i = 0; i <= currentday; i++)
                {
                    foreach (int it in dayOfWeeks)
                    {
                        if (i == it)
                        {
                            isSuccess = true;
                            break;
                        }
                    }
                    if (isSuccess)
                    {
                        break;
                    }
                    index++;
                }
            }

            if (isSuccess)
            {
                TimeSpan ts = dateTime.TimeOfDay - _runTime.TimeOfDay;
                nextDateTime = dateTime.AddDays(index) - ts;

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Maps "0" to "6" to DayOfWeek numbers, where "0" and "7" both mean Sunday. An unmatched
        /// string keeps the array's default 0 and so counts as Sunday.
        /// </summary>
        private DateTime CalcNextTime(DateTime dateTime, string[] interval)
        {
            DateTime nextDateTime;
            int[] ints = new int[interval.Length];
            for (int i = 0; i < interval.Length; i++)
            {
                switch (interval[i])
                {
                    case "1":
                        ints[i] = 1;
                        break;
                    case "2":
                        ints[i] = 2;
                        break;
                    case "3":
                        ints[i] = 3;
                        break;
                    case "4":
                        ints[i] = 4;
                        break;
                    case "5":
                        ints[i] = 5;
                        break;
                    case "6":
                        ints[i] = 6;
                        break;
                    case "0":
                        ints[i] = 0;
                        break;
                    case "7"://增加周日兼容性
                        ints[i] = 0;
                        break;
                }
            }
            // Sorted so that NextTimeByWeek finds the earliest later weekday and can wrap around
            // to ints[0].
            Array.Sort(ints);
            int currentday = (int)dateTime.DayOfWeek;
            int index = Array.IndexOf(ints, currentday);
            if(index == -1)
            {
                nextDateTime = NextTimeByWeek(dateTime, currentday, ints);
            }
            else
            {
                // If today is listed but its run time has passed, the next listed weekday is used;
                // at or before the run time, the result is today.
                if(dateTime.TimeOfDay>_runTime.TimeOfDay)
                {
                    nextDateTime = NextTimeByWeek(dateTime, currentday, ints);
                }
                else
                {
                    nextDateTime = dateTime.Date + _runTime.TimeOfDay;
                }
            }

            return nextDateTime;
        }

        /// <summary>
        /// Uses the first listed weekday after dayOfWeek in the same week, or else wraps to the
        /// smallest weekday of the next week. Example: list {1, 3, 5}, today Friday (5): no larger
        /// day exists, so 1 + 7 - 5 = 3 days ahead, which is Monday.
        /// </summary>
        private DateTime NextTimeByWeek(DateTime dateTime, int dayOfWeek, int[] ints)
        {
            DateTime nextDateTime;

            int temp = Array.FindIndex(ints, delegate (int num)
                {
                    if (num > dayOfWeek)
                        return true;
                    else
                        return false;
                });

            if(temp>=0)
            {
                int differenceInDays = ints[temp] - dayOfWeek;
                nextDateTime = dateTime.AddDays(differenceInDays).Date + _runTime.TimeOfDay;
            }
            else
            {
                // When today is the only listed day and its time has passed, this gives ints[0] +
                // 7 - dayOfWeek = 7, the same weekday next week.
                int differenceInDays = ints[0] + 7 - dayOfWeek;
                nextDateTime = dateTime.AddDays(differenceInDays).Date + _runTime.TimeOfDay;
            }
            return nextDateTime;
        }
        #endregion
    }

    /// <summary>
    /// 周期策略
    /// </summary>
    public class IntervalStrategy
    {
        private IntervalType _intervalType;//周期类型
        private string[] _specificRunTime;
        private DateTime specialRunTime;
        private int _fullBaKInverval;//全备份的间隔时间（单位：天）
        public DateTime SpecialRunTime
        {
            get { return specialRunTime; }
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="intervalStrategy"></param>
        public IntervalStrategy(string intervalStrategy)
        {
            // Null or empty input throws ArgumentNullException.
            if (string.IsNullOrEmpty(intervalStrategy))
                throw new ArgumentNullException();

            string[] strs = intervalStrategy.Split(new string[] { "[*2sp2*]" }, StringSplitOptions.None);

            // int.Parse throws on a non-numeric code. The cast does not check that the number is a
            // defined IntervalType.
            _intervalType = (IntervalType)int.Parse(strs[0]);
            // RealTime and SpecialTime need a second segment; without one, strs[1] throws
            // IndexOutOfRangeException.
            if (_intervalType == IntervalType.RealTime)
            {
                _fullBaKInverval = Convert.ToInt32(strs[1]);
            }
            else if (_intervalType == IntervalType.SpecialTime)
            {
                specialRunTime = Convert.ToDateTime(strs[1]);
            }
            else
            {
                // RemoveEmptyEntries drops the empty parts a trailing or doubled separator would
                // leave. The full-backup interval in a third segment is optional for these types.
                if (strs.Length > 1)
                    _specificRunTime = strs[1].Split(new string[] { "[*3sp3*]" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length > 2)
                    _fullBaKInverval = Convert.ToInt32(strs[2]);
            }
        }

        #region 属性

        public string[] SpecificRunTime
        {
            get { return _specificRunTime; }
            set { _specificRunTime = value; }
        }

        /// <summary>
        /// 执行周期类型枚举
        /// </summary>
        public IntervalType IntervalType
        {
            get { return _intervalType; }
        }
        /// <summary>
        /// 全备份的间隔时间（单位：天）
        /// </summary>
        public int FullBaKInverval
        {
            get { return _fullBaKInverval; }
            set { _fullBaKInverval = value; }
        }
        #endregion
    }

    /// <summary>
    /// 高级策略
    /// </summary>
    public class AdvancedStrategy
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="advancedStrategy"></param>
        public AdvancedStrategy(string advancedStrategy)
        { }

    }
}
