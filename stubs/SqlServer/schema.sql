-- The attendance system's tables that the service reads, for the SQL Server stand-in's PostgreSQL.
-- Each month's TimeAttendYYYYMM table is made LIKE TimeAttend.
CREATE SCHEMA dbo;

CREATE TABLE MainParameters (ParameterName text PRIMARY KEY, ParameterValue text);

CREATE TABLE Employees (EmployeeCode int PRIMARY KEY, SpecialID text, HiringDate timestamp,
    DepartmentCode text, PositionCode text, WorkHoures float, TotalSalary float, BasicSalary float);

CREATE TABLE IFWDEmployees (EmpID text PRIMARY KEY, FirstName text, LastName text);

CREATE TABLE TimeAttend (EmployeeCode int, Date timestamp, ShiftCode int, WorkMinutes float,
    OverMinutes float, AcTimeIn text, AcTimeOut text, VacationCode int);

CREATE TABLE ShiftsTypes (ShiftCode int PRIMARY KEY, WorkingHours float, ShiftTimeFrom text, ShiftTimeTo text);

CREATE TABLE Salary_Details (EmployeeCode int, BandCode text, Amount float);

-- Splits a delimited list into rows of val.
CREATE FUNCTION dbo.f_split(list text, delimiter text) RETURNS TABLE (val text)
    LANGUAGE sql IMMUTABLE AS $$ SELECT unnest(string_to_array(list, delimiter)) $$;
