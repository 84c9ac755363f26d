-- Sample data for the start command: three employees attended today, one with a single punch.
INSERT INTO MainParameters VALUES ('Start Period Transaction', '1');
INSERT INTO Employees VALUES
    (1, '101', '2019-03-01', 'FO', 'Clerk', 8, 9000, 6000),
    (2, '102', '2020-07-15', 'HK', 'Attendant', 8, 7200, 4800),
    (3, '103', '2021-01-10', 'FB', 'Waiter', 8, 6000, 4500);
INSERT INTO IFWDEmployees VALUES ('101', 'Sami', 'Haddad'), ('102', 'Lina', 'Khoury'), ('103', 'Omar', 'Nasser');
INSERT INTO ShiftsTypes VALUES (1, 8, '08:00', '16:00');
INSERT INTO Salary_Details VALUES (1, 'B01', 6000), (1, 'B02', 1500), (1, 'B03', 900), (2, 'B01', 4800), (3, 'B01', 4500);
SELECT format('CREATE TABLE TimeAttend%s (LIKE TimeAttend)', to_char(CURRENT_DATE, 'YYYYMM')) \gexec
SELECT format('INSERT INTO TimeAttend%s VALUES
    (1, CURRENT_DATE, 1, 570, 90, ''07:55'', ''17:30'', 0),
    (2, CURRENT_DATE, 1, 480, 0, ''08:00'', ''16:00'', 0),
    (3, CURRENT_DATE, 1, 240, 0, ''08:05'', NULL, 0)', to_char(CURRENT_DATE, 'YYYYMM')) \gexec
