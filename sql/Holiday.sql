-- Holiday table that HolidyList reads: one row a day, Bundesland names the states
-- (e.g. BW,Nrw) and stays empty for a holiday of every state.
CREATE TABLE Holiday (
  HolidayDay DATE NOT NULL PRIMARY KEY,
  Bundesland VARCHAR(100)
);
