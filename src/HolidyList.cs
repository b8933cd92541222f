/*
 * Answers whether a date is a public holiday, optionally limited to a set of Bundesland flags,
 * using all rows of the Holiday table loaded once into a static sorted list keyed by date. Each
 * entry's text names the states the day applies to; empty text means every state.
 */
namespace Zalvalin.Basics
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    #endregion

    public class HolidyList : SortedList<DateTime, string>
    {
        private static HolidyList holidays;

        public static bool IsHoliday(DateTime datum)
        {

            return IsHoliday(datum, Bundesland.Alle);
        }

        public static bool IsHoliday(DateTime datum, Bundesland bundeslaender)
        {
            if (holidays == null)
            {
                // Filled aside and shared only when complete, so a failed read is tried again.
                HolidyList list = new HolidyList();

                using (DbConnector conn = new DbConnector())
                {
                    using (DbCommand task = conn.CreateCommand("SELECT * FROM Holiday"))
                    {
                        SqlRowReader reader = new SqlRowReader(task);
                        foreach (SqlRow row in reader)
                        {
                            // SortedList.Add throws on a repeated date, which aborts the load.
                            list.Add(
                                (DateTime)row["HolidayDay"],
                                SqlUtil.ToString(row["Bundesland"])
                            );
                        }
                    }
                }
                holidays = list;
            }

            // Only the date part is looked up, so stored dates carrying a time part never match.
            if (holidays.ContainsKey(datum.Date))
            {
                string bl = holidays[datum.Date];

                //es gibt den Tag, aber abhängig vom Bundesland
                if (bundeslaender == Bundesland.Alle || string.IsNullOrEmpty(bl))
                    return true;

                foreach (Bundesland state in Enum.GetValues(typeof(Bundesland)))
                {
                    // Each enum value wholly contained in the requested flags is tried, and its
                    // name is searched as a case-insensitive substring of the entry; e.g. entry
                    // "BW, Nrw" with Nrw requested returns true.
                    if ((state & bundeslaender) == state)
                    {
                        string stateName;
                        switch (state)
                        {
                            case Bundesland.BW: stateName = "BW"; break;
                            case Bundesland.Nrw: stateName = "Nrw"; break;
                            default: stateName = state.ToString(); break;
                        }

                        if (bl.IndexOf(stateName, StringComparison.CurrentCultureIgnoreCase) >= 0)
                            return true;
                    }
                }

                return false;
            }

            return false;
        }
    }
}
