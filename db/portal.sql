-- The portal database in MariaDB's dialect: the tables and stored procedures that TicketDL calls,
-- and a few sample master rows. Running it again gives a clean state.

CREATE OR REPLACE TABLE Customer (Customer_Id INT PRIMARY KEY, Customer_Name VARCHAR(200), Email VARCHAR(200),
  Mobile VARCHAR(20), GUID INT, Email_OTP VARCHAR(6), Mobile_OTP VARCHAR(6));
CREATE OR REPLACE TABLE Module (Module_Id INT PRIMARY KEY, Module_Name VARCHAR(200), Customer_Id INT);
CREATE OR REPLACE TABLE Contact (Contact_Id INT PRIMARY KEY, Contact_Name VARCHAR(200), Email VARCHAR(200), Customer_Id INT);
CREATE OR REPLACE TABLE Status (Status_Id INT PRIMARY KEY, Status_Name VARCHAR(50));
CREATE OR REPLACE TABLE Escalation_Level (Level_Id INT PRIMARY KEY, Level_Name VARCHAR(100), Email VARCHAR(200));
CREATE OR REPLACE TABLE WorkItem (WorkItem_Id INT AUTO_INCREMENT PRIMARY KEY, Customer_Id INT, Token_No VARCHAR(20),
  WI_date DATETIME, Module_Id INT, Version VARCHAR(50), WorkItem_Desc TEXT, Contact_Id INT, User_Name VARCHAR(100),
  Reported_By VARCHAR(100), PID INT, Employee_Id INT, How_Reported VARCHAR(50), Priority_Id INT, SCType_Id INT,
  Efforts_Assigned DECIMAL(10,2), Target_Date DATETIME, Status_Id INT);
CREATE OR REPLACE TABLE Comment (Comment_Id INT AUTO_INCREMENT PRIMARY KEY, WorkItem_Id INT, UserName VARCHAR(100),
  Remark TEXT, Comment_Date DATETIME);
CREATE OR REPLACE TABLE SignOff (SignOff_Id INT AUTO_INCREMENT PRIMARY KEY, WorkItem_Id INT, Status_Id INT,
  UserName VARCHAR(100), Remark TEXT, SignOff_Date DATETIME);
CREATE OR REPLACE TABLE Escalation (SRNO INT AUTO_INCREMENT PRIMARY KEY, WorkItem_Id INT, Level_Id INT,
  UserName VARCHAR(100), Remark TEXT, Escalation_Date DATETIME);
CREATE OR REPLACE TABLE Document (Document_Id INT AUTO_INCREMENT PRIMARY KEY, WorkItem_Id INT, File_Name VARCHAR(260));
CREATE OR REPLACE TABLE Progress (Progress_Id INT AUTO_INCREMENT PRIMARY KEY, WorkItem_Id INT, Status_Id INT,
  UserName VARCHAR(100), Remark TEXT, Progress_Date DATETIME);
CREATE OR REPLACE TABLE Assignment (Assignment_Id INT AUTO_INCREMENT PRIMARY KEY, WorkItem_Id INT, Employee_Id INT,
  Assigned_Date DATETIME);
CREATE OR REPLACE TABLE Token_Alert (Item_Id INT AUTO_INCREMENT PRIMARY KEY, WorkItem_Id INT, Process_Id INT, Ref_Id INT,
  Email_From VARCHAR(200), Email_To VARCHAR(2000), Created_By VARCHAR(100), Remark TEXT, Sent_By VARCHAR(100), Sent_Date DATETIME);
CREATE OR REPLACE TABLE TimeSheet_Entry (Employee_Id INT, Date DATE, Customer_ID INT, Module_Id INT, Hours DECIMAL(5,2),
  Remark TEXT, IS_GENERAL TINYINT(1));

INSERT INTO Customer (Customer_Id, Customer_Name, Email, Mobile, GUID) VALUES
  (1, 'Acme Traders', 'it@acme.example', '9000000001', 1001), (2, 'Globex Foods', 'it@globex.example', '9000000002', 1002);
INSERT INTO Module VALUES (1, 'Billing', 1), (2, 'Inventory', 1), (3, 'Payroll', 2);
INSERT INTO Contact VALUES (1, 'Asha Rao', 'asha@acme.example', 1), (2, 'Ravi Iyer', 'ravi@acme.example', 1),
  (3, 'Meera Nair', 'meera@globex.example', 2);
INSERT INTO Status VALUES (1, 'Open'), (2, 'Closed'), (3, 'Signed off');
INSERT INTO Escalation_Level VALUES (1, 'Team Lead', 'lead@support.example'), (2, 'Manager', 'manager@support.example');

DELIMITER //

-- The addresses to notify: those passed in, then the ticket contact's.
CREATE OR REPLACE FUNCTION FN_Notify(WorkItem_Id INT, Email VARCHAR(2000)) RETURNS VARCHAR(2000) READS SQL DATA
  RETURN CONCAT_WS(';', NULLIF(Email, ''),
    (SELECT c.Email FROM WorkItem w JOIN Contact c ON c.Contact_Id = w.Contact_Id WHERE w.WorkItem_Id = WorkItem_Id)) //

CREATE OR REPLACE PROCEDURE SP_CP_GetModules(GUID INT)
  SELECT m.Module_Id, m.Module_Name FROM Module m JOIN Customer c ON c.Customer_Id = m.Customer_Id
  WHERE c.GUID = GUID ORDER BY m.Module_Id //

CREATE OR REPLACE PROCEDURE SP_CP_GetCustomerDetails(GUID INT)
  SELECT c.Customer_Id, c.Customer_Name, c.Email, c.Mobile FROM Customer c WHERE c.GUID = GUID //
