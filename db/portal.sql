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

CREATE OR REPLACE PROCEDURE SP_CP_GetMasters_Token(WorkItem_Id INT, Customer_Id INT)
BEGIN
  SELECT m.Module_Id, m.Module_Name FROM Module m WHERE m.Customer_Id = Customer_Id ORDER BY m.Module_Id;
  SELECT c.Contact_Id, c.Contact_Name, c.Email FROM Contact c WHERE c.Customer_Id = Customer_Id ORDER BY c.Contact_Id;
END //

CREATE OR REPLACE PROCEDURE SP_CP_Token_InsertUpdate(Customer_Id INT, INOUT WorkItem_Id INT, INOUT Token_No VARCHAR(2000),
  Date DATETIME, Module_Id INT, Version VARCHAR(50), Description TEXT, Contact_Id INT, User_Name VARCHAR(100),
  Reported_By VARCHAR(100), PID INT, Employee_Id INT, How_Reported VARCHAR(50), Priority_Id INT, SCType_Id INT,
  Efforts_Assigned DECIMAL(10,2), Target_Date DATETIME)
BEGIN
  IF IFNULL(WorkItem_Id, 0) = 0 THEN
    INSERT INTO WorkItem (Customer_Id, WI_date, Module_Id, Version, WorkItem_Desc, Contact_Id, User_Name, Reported_By, PID,
      Employee_Id, How_Reported, Priority_Id, SCType_Id, Efforts_Assigned, Target_Date, Status_Id)
    VALUES (Customer_Id, Date, Module_Id, Version, Description, Contact_Id, User_Name, Reported_By, PID,
      Employee_Id, How_Reported, Priority_Id, SCType_Id, Efforts_Assigned, Target_Date, 1);
    SET WorkItem_Id = LAST_INSERT_ID(), Token_No = CONCAT('T', LPAD(WorkItem_Id, 6, '0'));
    UPDATE WorkItem w SET w.Token_No = Token_No WHERE w.WorkItem_Id = WorkItem_Id;
  ELSE
    UPDATE WorkItem w SET w.WI_date = Date, w.Module_Id = Module_Id, w.Version = Version, w.WorkItem_Desc = Description,
      w.Contact_Id = Contact_Id, w.User_Name = User_Name, w.Reported_By = Reported_By, w.PID = PID,
      w.Employee_Id = Employee_Id, w.How_Reported = How_Reported, w.Priority_Id = Priority_Id, w.SCType_Id = SCType_Id,
      w.Efforts_Assigned = Efforts_Assigned, w.Target_Date = Target_Date
    WHERE w.WorkItem_Id = WorkItem_Id AND w.Customer_Id = Customer_Id;
    SET Token_No = (SELECT w.Token_No FROM WorkItem w WHERE w.WorkItem_Id = WorkItem_Id AND w.Customer_Id = Customer_Id);
  END IF;
  IF Employee_Id > 0 AND Token_No IS NOT NULL AND NOT Employee_Id <=> (SELECT a.Employee_Id FROM Assignment a
      WHERE a.WorkItem_Id = WorkItem_Id ORDER BY a.Assignment_Id DESC LIMIT 1) THEN
    INSERT INTO Assignment (WorkItem_Id, Employee_Id, Assigned_Date) VALUES (WorkItem_Id, Employee_Id, NOW());
  END IF;
END //

CREATE OR REPLACE PROCEDURE SP_CP_GetTokenDetails_List(GUID INT, Module_Id INT, From_Date DATETIME, To_Date DATETIME,
  WorkItem_Id INT, Status INT, Description VARCHAR(500), PageIndex INT, PageSize INT)
BEGIN
  DECLARE Skip INT DEFAULT (GREATEST(PageIndex, 1) - 1) * PageSize;
  CREATE OR REPLACE TEMPORARY TABLE Found AS
    SELECT w.* FROM WorkItem w JOIN Customer c ON c.Customer_Id = w.Customer_Id
    WHERE c.GUID = GUID AND w.WI_date BETWEEN From_Date AND To_Date
      AND (IFNULL(Module_Id, 0) = 0 OR w.Module_Id = Module_Id)
      AND (IFNULL(WorkItem_Id, 0) = 0 OR w.WorkItem_Id = WorkItem_Id)
      AND (IFNULL(Status, 0) = 0 OR w.Status_Id = Status)
      AND (IFNULL(Description, '') = '' OR w.WorkItem_Desc LIKE CONCAT('%', Description, '%'));
  SELECT * FROM Found f ORDER BY f.WI_date DESC, f.WorkItem_Id DESC LIMIT Skip, PageSize;
  SELECT COUNT(*) FROM Found;
  DROP TEMPORARY TABLE Found;
END //

CREATE OR REPLACE PROCEDURE SP_CP_GetTokenDetails_Single(WorkItem_Id INT, Customer_Id INT, UserName VARCHAR(100), Mode INT)
BEGIN
  SELECT w.* FROM WorkItem w WHERE w.WorkItem_Id = WorkItem_Id AND w.Customer_Id = Customer_Id;
  SELECT c.Comment_Id, c.UserName, c.Remark, c.Comment_Date FROM Comment c WHERE c.WorkItem_Id = WorkItem_Id ORDER BY 1;
  SELECT s.SignOff_Id, s.Status_Id, s.UserName, s.Remark, s.SignOff_Date FROM SignOff s WHERE s.WorkItem_Id = WorkItem_Id ORDER BY 1;
  SELECT l.Level_Id, l.Level_Name, l.Email FROM Escalation_Level l ORDER BY 1;
  SELECT e.SRNO, e.Level_Id, e.UserName, e.Remark, e.Escalation_Date FROM Escalation e WHERE e.WorkItem_Id = WorkItem_Id ORDER BY 1;
  SELECT d.Document_Id, d.File_Name FROM Document d WHERE d.WorkItem_Id = WorkItem_Id ORDER BY 1;
  SELECT p.Progress_Id, p.Status_Id, p.UserName, p.Remark, p.Progress_Date FROM Progress p WHERE p.WorkItem_Id = WorkItem_Id ORDER BY 1;
  SELECT a.Employee_Id, a.Assigned_Date FROM Assignment a WHERE a.WorkItem_Id = WorkItem_Id ORDER BY a.Assignment_Id;
END //

CREATE OR REPLACE PROCEDURE SP_CP_Token_Comment(WorkItem_Id INT, Customer_Id INT, UserName VARCHAR(100), Remark TEXT,
  INOUT Comment_Id INT, INOUT EmailID VARCHAR(2000))
BEGIN
  INSERT INTO Comment (WorkItem_Id, UserName, Remark, Comment_Date)
    SELECT w.WorkItem_Id, UserName, Remark, NOW() FROM WorkItem w WHERE w.WorkItem_Id = WorkItem_Id AND w.Customer_Id = Customer_Id;
  SET Comment_Id = LAST_INSERT_ID(), EmailID = FN_Notify(WorkItem_Id, EmailID);
END //

CREATE OR REPLACE PROCEDURE SP_CP_Token_Escalate(WorkItem_Id INT, Customer_Id INT, UserName VARCHAR(100), Remark TEXT,
  Level_Id INT, INOUT SRNO INT)
BEGIN
  INSERT INTO Escalation (WorkItem_Id, Level_Id, UserName, Remark, Escalation_Date)
    SELECT w.WorkItem_Id, Level_Id, UserName, Remark, NOW() FROM WorkItem w WHERE w.WorkItem_Id = WorkItem_Id AND w.Customer_Id = Customer_Id;
  SET SRNO = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE SP_CP_Token_SignOff(WorkItem_Id INT, Customer_Id INT, UserName VARCHAR(100), Remark TEXT,
  New_Status_Id INT, INOUT Email_Id VARCHAR(2000), INOUT Prpgress_Id INT)
BEGIN
  UPDATE WorkItem w SET w.Status_Id = New_Status_Id WHERE w.WorkItem_Id = WorkItem_Id AND w.Customer_Id = Customer_Id;
  IF ROW_COUNT() > 0 THEN
    INSERT INTO SignOff (WorkItem_Id, Status_Id, UserName, Remark, SignOff_Date) VALUES (WorkItem_Id, New_Status_Id, UserName, Remark, NOW());
    INSERT INTO Progress (WorkItem_Id, Status_Id, UserName, Remark, Progress_Date) VALUES (WorkItem_Id, New_Status_Id, UserName, Remark, NOW());
    SET Prpgress_Id = LAST_INSERT_ID();
  END IF;
  SET Email_Id = FN_Notify(WorkItem_Id, Email_Id);
END //

CREATE OR REPLACE PROCEDURE SP_CP_Token_SetStatus(WorkItem_Id INT, Customer_Id INT, UserName VARCHAR(100), Remark TEXT,
  New_Status_Id INT, INOUT Email_Id VARCHAR(2000))
BEGIN
  UPDATE WorkItem w SET w.Status_Id = New_Status_Id WHERE w.WorkItem_Id = WorkItem_Id AND w.Customer_Id = Customer_Id;
  IF ROW_COUNT() > 0 THEN
    INSERT INTO Progress (WorkItem_Id, Status_Id, UserName, Remark, Progress_Date) VALUES (WorkItem_Id, New_Status_Id, UserName, Remark, NOW());
  END IF;
  SET Email_Id = FN_Notify(WorkItem_Id, Email_Id);
END //

CREATE OR REPLACE PROCEDURE SP_CP_Token_Close(WorkItem_Id INT, Customer_Id INT, UserName VARCHAR(100), Remark TEXT,
  INOUT Email_Id VARCHAR(2000))
  CALL SP_CP_Token_SetStatus(WorkItem_Id, Customer_Id, UserName, Remark, 2, Email_Id) //

CREATE OR REPLACE PROCEDURE SP_CP_Token_ReOpen(WorkItem_Id INT, Customer_Id INT, UserName VARCHAR(100), Remark TEXT,
  INOUT Email_Id VARCHAR(2000))
  CALL SP_CP_Token_SetStatus(WorkItem_Id, Customer_Id, UserName, Remark, 1, Email_Id) //

CREATE OR REPLACE PROCEDURE SP_CP_Token_Delete(WorkItem_Id INT, Customer_Id INT, UserName VARCHAR(100), Remark TEXT,
  INOUT Email_Id VARCHAR(2000))
BEGIN
  SET Email_Id = FN_Notify(WorkItem_Id, Email_Id);
  DELETE w FROM WorkItem w WHERE w.WorkItem_Id = WorkItem_Id AND w.Customer_Id = Customer_Id;
END //

CREATE OR REPLACE PROCEDURE SP_CP_GetTokenSummary(Customer_Id INT, UserName VARCHAR(100))
  SELECT s.Status_Id, s.Status_Name, COUNT(w.WorkItem_Id) AS Token_Count
  FROM Status s LEFT JOIN WorkItem w ON w.Status_Id = s.Status_Id AND w.Customer_Id = Customer_Id
  GROUP BY s.Status_Id, s.Status_Name ORDER BY s.Status_Id //

CREATE OR REPLACE PROCEDURE SP_CP_TokenAlert_Init(WorkItem_Id INT, Process_Id INT, Ref_Id INT, Email_From VARCHAR(200),
  UserName VARCHAR(100))
BEGIN
  INSERT INTO Token_Alert (WorkItem_Id, Process_Id, Ref_Id, Email_From, Email_To, Created_By)
    SELECT w.WorkItem_Id, Process_Id, Ref_Id, Email_From, FN_Notify(w.WorkItem_Id, ''), UserName
    FROM WorkItem w WHERE w.WorkItem_Id = WorkItem_Id;
  IF ROW_COUNT() > 0 THEN
    SELECT a.Item_Id, w.Token_No, w.WorkItem_Desc, a.Email_From, a.Email_To, a.Process_Id, a.Ref_Id
    FROM Token_Alert a JOIN WorkItem w ON w.WorkItem_Id = a.WorkItem_Id WHERE a.Item_Id = LAST_INSERT_ID();
  END IF;
END //

CREATE OR REPLACE PROCEDURE SP_CP_TokenAlert_Update(Item_Id INT, Remark TEXT, UserName VARCHAR(100))
  UPDATE Token_Alert a SET a.Remark = Remark, a.Sent_By = UserName, a.Sent_Date = NOW() WHERE a.Item_Id = Item_Id //

CREATE OR REPLACE PROCEDURE SP_WEB_WorkItems_SummaryReport(FromDate DATETIME, ToDate DATETIME, Customer_Id INT, Emp_Id INT,
  UserName VARCHAR(100), HostName VARCHAR(100), ReportName VARCHAR(100), Type INT, Sort_By VARCHAR(100))
  SELECT w.Module_Id, m.Module_Name, w.SCType_Id, COUNT(*) AS Total_Count,
    COUNT(CASE WHEN w.Status_Id = 1 THEN 1 END) AS Open_Count, COUNT(CASE WHEN w.Status_Id = 2 THEN 1 END) AS Closed_Count
  FROM WorkItem w JOIN Module m ON m.Module_Id = w.Module_Id
  WHERE w.WI_date BETWEEN FromDate AND ToDate AND (IFNULL(Customer_Id, 0) = 0 OR w.Customer_Id = Customer_Id)
    AND (IFNULL(Emp_Id, 0) = 0 OR w.Employee_Id = Emp_Id)
  GROUP BY w.Module_Id, m.Module_Name, w.SCType_Id ORDER BY m.Module_Name, w.SCType_Id //

CREATE OR REPLACE PROCEDURE SP_WEB_WorkItems_SummaryReport_DrillDown(FromDate DATETIME, ToDate DATETIME, Customer_Id INT,
  Emp_Id INT, Module_Id INT, SCType_Id INT, UserName VARCHAR(100), HostName VARCHAR(100), ReportName VARCHAR(100), StatusType INT)
  SELECT w.WorkItem_Id, w.Token_No, w.WI_date, w.WorkItem_Desc, w.Status_Id FROM WorkItem w
  WHERE w.WI_date BETWEEN FromDate AND ToDate AND (IFNULL(Customer_Id, 0) = 0 OR w.Customer_Id = Customer_Id)
    AND (IFNULL(Emp_Id, 0) = 0 OR w.Employee_Id = Emp_Id) AND w.Module_Id = Module_Id AND w.SCType_Id = SCType_Id
    AND (IFNULL(StatusType, 0) = 0 OR w.Status_Id = StatusType)
  ORDER BY w.WorkItem_Id //

CREATE OR REPLACE PROCEDURE SP_EP_GetTimesheet(Employee_Id INT, Date DATETIME, Customer_ID INT, Module_ID INT, IS_GENERAL TINYINT(1))
  SELECT t.* FROM TimeSheet_Entry t
  WHERE t.Employee_Id = Employee_Id AND t.Date = DATE(Date) AND t.IS_GENERAL = IS_GENERAL
    AND (IFNULL(Customer_ID, 0) = 0 OR t.Customer_ID = Customer_ID) AND (IFNULL(Module_ID, 0) = 0 OR t.Module_Id = Module_ID)
  ORDER BY t.Customer_ID, t.Module_Id //

-- TimeSheet arrives as JSON: an array of rows, each an array in TimeSheetData's property order.
CREATE OR REPLACE PROCEDURE SP_EP_TimeSheet_Save(TimeSheet LONGTEXT)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE Entry AS SELECT * FROM JSON_TABLE(TimeSheet, '$[*]' COLUMNS (
    Employee_Id INT PATH '$[0]', Date DATE PATH '$[1]', Customer_ID INT PATH '$[2]', Module_Id INT PATH '$[3]',
    Hours DECIMAL(5,2) PATH '$[4]', Remark TEXT PATH '$[5]', IS_GENERAL TINYINT(1) PATH '$[6]')) j;
  DELETE t FROM TimeSheet_Entry t JOIN (SELECT DISTINCT Employee_Id, Date FROM Entry) e
    ON e.Employee_Id = t.Employee_Id AND e.Date = t.Date;
  INSERT INTO TimeSheet_Entry SELECT * FROM Entry;
  DROP TEMPORARY TABLE Entry;
END //

CREATE OR REPLACE PROCEDURE SP_SendOTP(Customer_Id INT, Customer_Name VARCHAR(200), Mobile VARCHAR(20), Email VARCHAR(200), GUID INT)
  UPDATE Customer c SET c.Email_OTP = LPAD(FLOOR(RAND() * 1000000), 6, '0'), c.Mobile_OTP = LPAD(FLOOR(RAND() * 1000000), 6, '0')
  WHERE c.Customer_Id = Customer_Id //

CREATE OR REPLACE PROCEDURE SP_VerifyOTP(Customer_Id INT, Email_OTP VARCHAR(6), Mobile_OTP VARCHAR(6), INOUT Message VARCHAR(2000))
  SET Message = IF(EXISTS(SELECT 1 FROM Customer c WHERE c.Customer_Id = Customer_Id AND c.Email_OTP = Email_OTP
    AND c.Mobile_OTP = Mobile_OTP), 'OTP verified', 'Invalid OTP') //

DELIMITER ;
