using System;
using System.Globalization;

namespace Zalvalin.Basics.Example {
  /// <summary>
  /// Tells whether -date (yyyy-MM-dd) is a holiday, in the state -land when given, and logs the
  /// answer to the report file.
  /// </summary>
  class Program {
    static void Main() {
      DateTime date = DateTime.Parse(CommandLine.GetArgumentValue("-date"), CultureInfo.InvariantCulture);
      string land = CommandLine.GetArgumentValue("-land");
      Bundesland state = land == "" ? Bundesland.Alle : (Bundesland)Enum.Parse(typeof(Bundesland), land, true);

      string answer = String.Format("{0:yyyy-MM-dd} is {1}a holiday", date, HolidyList.IsHoliday(date, state) ? "" : "not ");
      Console.WriteLine(answer);
      Report.Instanz.Write(answer);
    }
  }
}
