/*
 * Provides DateTime helpers: rounding down to a tick multiple, min and max, and culture-aware text
 * for dates, date ranges and hour durations. ToIntervall builds on ToString, which strips midnight
 * time suffixes.
 */
using System;
using System.Globalization;




using System.Web.UI.WebControls;





namespace Zalvalin.Basics {
  public static class DateUtil {

    public static DateTime Truncate(this DateTime dateTime, long ticks) {
      // Subtracts the remainder: Ticks 125 with step 10 gives remainder 5 and returns Ticks 120. A
      // step of zero throws DivideByZeroException.
      var modTicks = dateTime.Ticks % ticks;
      return modTicks == 0 ? dateTime : dateTime.AddTicks(-modTicks);
    }


    public static DateTime Truncate(this DateTime dateTime, TimeSpan ticks) {
      var modTicks = dateTime.Ticks % ticks.Ticks;
      return modTicks == 0 ? dateTime : dateTime.AddTicks(-modTicks);
    }


    public static DateTime Min(System.DateTime d1, System.DateTime d2) {
      if (d2 < d1) return d2; else return d1;
    }


    public static DateTime Max(System.DateTime d1, System.DateTime d2) {
      if (d2 > d1) return d2; else return d1;
    }



    public static string ToIntervall(DateTime? d1, DateTime? d2, CultureInfo cInfo, string until) {
      String result = "";
      DateTime start = DateTime.MinValue;
      if (d1.HasValue) {
        if (d1.Value.Year == DateTime.Today.Year)
          result += DateUtil.ToString(d1, cInfo, "g");
        else
          result += DateUtil.ToString(d1, cInfo, "g");
        start = d1.Value;
      }
      // The end is printed only when it lies after the start or no start exists; with no start,
      // start stays MinValue.
      if (d2.HasValue && (d2 > d1 || d1 == null)) {
        result += " " + until + " ";
        DateTime d = d2.Value;
        // Only an end on the same date as the start prints just its time.
        if (d.Date == start.Date)
          result += DateUtil.ToString(d, cInfo, "t");
        else if (d.Year == start.Year)
          result += DateUtil.ToString(d, cInfo, "g");
        else
          result += DateUtil.ToString(d, cInfo, "g");
        // Drops a midnight time left inside the range text, keeping the separating space.
        result = result.Replace(" 00:00", " ");
      }
      return result;
    }


    public static string ToDuration(decimal? duration) {
      String result = "";
      if (duration > 0) {
        // Duration is in hours. For example, 1.5 becomes TimeSpan 1:30:00, formatted as
        // days:hours:minutes "0:1:30", and the leading "0:" is then cut to give "1:30"; 26.5 gives
        // "1:2:30". Null, zero or negative input gives an empty string.
        result = new TimeSpan((int)Math.Truncate(duration.Value), (int)(duration.Value * 60m % 60m), 0).ToString("d\\:h\\:mm");
        if (result.StartsWith("00:")) result = result.Substring(3);
        else if (result.StartsWith("0:")) result = result.Substring(2);
        else if (result.StartsWith(":")) result = result.Substring(1);
      }
      return result;
    }



    static readonly string[] _Replaces = new[] { " 12:00:00 AM", " 00:00:00", " 12:00 AM", " 00:00" };

    public static string ToString(DateTime? date, CultureInfo cInfo = null, string format = "g", string defaultIfNull = null) {
      if (!date.HasValue)
        return defaultIfNull;
      if (cInfo == null)
        cInfo = CultureInfo.CurrentCulture;

      string result = date.Value.ToString(format, cInfo);
      // Only the first listed suffix that ends the text is removed, so a time exactly at midnight
      // leaves just the date part.
      foreach (string end in _Replaces)
        if (result.EndsWith(end)) {
          result = result.Replace(end, "");
          break;
        }
      return result;
    }


    public static string ToShortString(DateTime? date, CultureInfo cInfo = null, string defaultIfNull = null) {
      if (!date.HasValue)
        return defaultIfNull;
      if (cInfo == null)
        cInfo = CultureInfo.CurrentCulture;

      // Shortens four-digit years to two, e.g. pattern dd.MM.yyyy becomes dd.MM.yy.
      var format = cInfo.DateTimeFormat.ShortDatePattern.Replace("yyyy", "yy");
      return date.Value.ToString(format, cInfo);
    }



  }


}
