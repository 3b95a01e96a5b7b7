-- Card charges for the report.
CREATE OR REPLACE VIEW vw_rpt_ccdetail AS
SELECT pk, account_number, ccprocessor, charge_amount FROM ccdetail;
