-- Schema of the WhatsApp service: its queue, and the look-ups its senders call for the WhatsApp address
-- of an API type and the message template of an SMS type and firm.

CREATE TABLE SENDWAPPSMS_LOG (
    MessageId     INT IDENTITY(1,1) PRIMARY KEY,
    MobileNo      VARCHAR(20),
    ReceiverCode  VARCHAR(50),
    ReceiverName  NVARCHAR(200),
    MessageType   VARCHAR(50),     -- the kind of file: Text, Pdf, Video, Image, Image+Text, Pdf+Text
    ServiceName   NVARCHAR(200),   -- the next service (R-WAPP), the membership expiry date (M-WAPP)
    MessageText   NVARCHAR(MAX),
    ImagePdfPath  NVARCHAR(500),
    InvoiceNo     VARCHAR(50),
    OldAmount     VARCHAR(50),
    Amount        VARCHAR(50),
    Firm          NVARCHAR(200),
    SMSType       VARCHAR(20),
    SendStatus    VARCHAR(1),      -- NULL or 0 to send, 1 sent, 2 invalid number
    ReceiveStatus NVARCHAR(MAX),
    ReceiveDate   DATETIME,
    ReceiveTime   VARCHAR(8)
);
GO

CREATE TABLE SMSAPI_MASTER (
    MessageType VARCHAR(50),
    APIType     VARCHAR(100),
    IsEnabled   BIT,
    SMSAPI      VARCHAR(1050)
);
GO

CREATE TABLE SMSTEXT_MASTER (
    MessageType VARCHAR(50),
    SMSType     VARCHAR(100),
    SMSStatus   VARCHAR(20),
    SMSFirm     NVARCHAR(200),
    SMSText     VARCHAR(520)
);
GO

CREATE PROCEDURE CALLSMSAPI
    @MessageType VARCHAR(50),
    @APIType     VARCHAR(100),
    @IsEnabled   BIT,
    @SMSAPI      VARCHAR(1050) OUTPUT
AS
BEGIN
    SELECT @SMSAPI = SMSAPI FROM SMSAPI_MASTER
    WHERE MessageType = @MessageType AND APIType = @APIType AND IsEnabled = @IsEnabled
END
GO

CREATE PROCEDURE CALLSMSTEXT
    @MessageType VARCHAR(50),
    @SMSType     VARCHAR(100),
    @SMSStatus   VARCHAR(20),
    @SMSFirm     NVARCHAR(200),
    @SMSText     VARCHAR(520) OUTPUT
AS
BEGIN
    SELECT @SMSText = SMSText FROM SMSTEXT_MASTER
    WHERE MessageType = @MessageType AND SMSType = @SMSType AND SMSStatus = @SMSStatus AND SMSFirm = @SMSFirm
END
GO
