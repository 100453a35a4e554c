-- Data for the SQL Server stand-in: every API type the senders ask CALLSMSAPI for, pointing at the WhatsApp Web
-- stand-in, and a CALLSMSTEXT template for every SMS type they ask for, for the firm of the README's example.

INSERT INTO SMSAPI_MASTER (MessageType, APIType, IsEnabled, SMSAPI) VALUES
('Whats App Automation', 'SMS WhatsApp', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Bill Amount', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Bill Amount(Admin)', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Bill Modify Amount(Admin)', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Bill Cancel Amount(Admin)', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Job Amount', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Job Amount(Admin)', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Job Modify Amount(Admin)', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Job Cancel Amount(Admin)', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Job Reference Point', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Job Point', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Package Total/Ser/Bal Amount', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Appoint Amount', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Appoint Amount(Admin)', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Appoint Modify Amount(Admin)', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Appoint Cancel Amount(Admin)', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Appoint Reference Point', 1, 'http://127.0.0.1:5080/send?phone='),
('Whats App Automation', 'SMS Appoint Point', 1, 'http://127.0.0.1:5080/send?phone=');

INSERT INTO SMSTEXT_MASTER (MessageType, SMSType, SMSStatus, SMSFirm, SMSText) VALUES
('Whats App Automation', 'SMS Bill Amount', 'Active', 'SoltaNex Salon', 'Dear {CustomerName}, your bill {Bill/Job/AppointNo} comes to Rs. {Bill/Job/AppointAmount}. Thank you, {Firm}'),
('Whats App Automation', 'SMS Bill Amount(Admin)', 'Active', 'SoltaNex Salon', '{Firm}: bill {Bill/Job/AppointNo} of {CustomerName} for Rs. {Bill/Job/AppointAmount}'),
('Whats App Automation', 'SMS Bill Modify Amount(Admin)', 'Active', 'SoltaNex Salon', '{Firm}: bill {Bill/Job/AppointNo} of {CustomerName} changed from Rs. {Bill/Job/AppointOldAmount} to Rs. {Bill/Job/AppointNewAmount}'),
('Whats App Automation', 'SMS Bill Cancel Amount(Admin)', 'Active', 'SoltaNex Salon', '{Firm}: bill {Bill/Job/AppointNo} of {CustomerName} for Rs. {Bill/Job/AppointCancelAmount} cancelled'),
('Whats App Automation', 'SMS Job Amount', 'Active', 'SoltaNex Salon', 'Dear {CustomerName}, your job {Bill/Job/AppointNo} comes to Rs. {Bill/Job/AppointAmount}. Thank you, {Firm}'),
('Whats App Automation', 'SMS Job Amount(Admin)', 'Active', 'SoltaNex Salon', '{Firm}: job {Bill/Job/AppointNo} of {CustomerName} for Rs. {Bill/Job/AppointAmount}'),
('Whats App Automation', 'SMS Job Modify Amount(Admin)', 'Active', 'SoltaNex Salon', '{Firm}: job {Bill/Job/AppointNo} of {CustomerName} changed from Rs. {Bill/Job/AppointOldAmount} to Rs. {Bill/Job/AppointNewAmount}'),
('Whats App Automation', 'SMS Job Cancel Amount(Admin)', 'Active', 'SoltaNex Salon', '{Firm}: job {Bill/Job/AppointNo} of {CustomerName} for Rs. {Bill/Job/AppointCancelAmount} cancelled'),
('Whats App Automation', 'SMS Appoint Amount', 'Active', 'SoltaNex Salon', 'Dear {CustomerName}, your appointment {Bill/Job/AppointNo} comes to Rs. {Bill/Job/AppointAmount}. Thank you, {Firm}'),
('Whats App Automation', 'SMS Appoint Amount(Admin)', 'Active', 'SoltaNex Salon', '{Firm}: appointment {Bill/Job/AppointNo} of {CustomerName} for Rs. {Bill/Job/AppointAmount}'),
('Whats App Automation', 'SMS Appoint Modify Amount(Admin)', 'Active', 'SoltaNex Salon', '{Firm}: appointment {Bill/Job/AppointNo} of {CustomerName} changed from Rs. {Bill/Job/AppointOldAmount} to Rs. {Bill/Job/AppointNewAmount}'),
('Whats App Automation', 'SMS Appoint Cancel Amount(Admin)', 'Active', 'SoltaNex Salon', '{Firm}: appointment {Bill/Job/AppointNo} of {CustomerName} for Rs. {Bill/Job/AppointCancelAmount} cancelled');
GO
