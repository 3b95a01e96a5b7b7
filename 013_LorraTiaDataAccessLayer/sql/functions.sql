-- Company database: functions and procedures that 013 and the domain services call by name.
-- Load after tables.sql, with the company schema first on the search_path.

-- Database time as text, for the time_stamp columns (ManageTimeStamp.GetDatabaseTimeStamp_Time4Stamps).
CREATE OR REPLACE FUNCTION time4stamps() RETURNS text
LANGUAGE sql AS $$
    SELECT to_char(localtimestamp, 'YYYY-MM-DD HH24:MI:SS')
$$;

-- Gives the event with this UID the next record number (law2.rno) and returns it as vttnum.
-- Called through Commands.Common.QueryAbacusSP: CALL ...(:EventUid, 'result'); fetch all in "result".
CREATE OR REPLACE PROCEDURE sp_webapi_assigneventrecordnumber(eventuid text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
DECLARE
    next_rno bigint;
BEGIN
    SELECT COALESCE(MAX(rno), 0) + 1 INTO next_rno FROM law2;
    UPDATE law2 SET rno = next_rno WHERE u_id = eventuid AND rno = 0;
    OPEN result FOR SELECT rno AS vttnum FROM law2 WHERE u_id = eventuid;
END
$$;

-- Gives the time ticket with this key the next ticket number (time_tickets.ticket_number) and
-- returns it as vttnum. Called by 018 ManageTimeTickets through Commands.Common.QueryAbacusSP:
-- CALL ...(:TimeTicketUid, :MatterNum, 'result'); fetch all in "result".
CREATE OR REPLACE PROCEDURE sp_webapi_assignticketnumber(timeticketuid integer, matternum text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
DECLARE
    next_no bigint;
BEGIN
    SELECT COALESCE(MAX(ticket_number), 0) + 1 INTO next_no FROM time_tickets;
    UPDATE time_tickets SET ticket_number = next_no WHERE unique_identifier = timeticketuid AND COALESCE(ticket_number, 0) = 0;
    OPEN result FOR SELECT ticket_number AS vttnum FROM time_tickets WHERE unique_identifier = timeticketuid;
END
$$;

-- A matter's accounts-receivable balance on a date as the client portal shows it: billed (the
-- invoice amount as 025 GetUnpaidInvoices reckons it) less receipts, up to that date, less the
-- portal payments waiting to be posted. Called by 025 GetMattersWithBalance (018 MatterWithBalance,
-- InvoiceByMatter): MatterARBalanceForCP(m.matter_number, 'yyyy-MM-dd') AS MatterARBalance.
CREATE OR REPLACE FUNCTION matterarbalanceforcp(matternum text, asof date) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT (SELECT COALESCE(SUM(fees_billed + misc_debits_billed - misc_credits_billed + hard_costs_billed + soft_costs_billed
                                + taxes_billed + late_charges_billed + retainer_billed), 0)
              FROM billing_detail WHERE matter_number = matternum AND date_of_bill <= asof)
         - (SELECT COALESCE(SUM(amount), 0) FROM cash_receipts WHERE matter_number = matternum AND date <= asof)
         - (SELECT COALESCE(SUM(fees_paid + hard_costs_paid + soft_costs_paid + taxes_paid + late_charges_paid + retainer_paid), 0)
              FROM post_client_payments WHERE description = 'Pymt via Client Portal' AND matter_number = matternum)
$$;

-- Whether a matter's receivable (billed less receipts up to the date) equals what its unpaid
-- invoices still owe; 025 GetMattersWithBalance lists the unpaid invoices only then.
-- Called beside the one above: ARinSyncWithUnpaidInv(m.matter_number, 'yyyy-MM-dd') AS ARinSync.
CREATE OR REPLACE FUNCTION arinsyncwithunpaidinv(matternum text, asof date) RETURNS boolean
LANGUAGE sql STABLE AS $$
    SELECT (SELECT COALESCE(SUM(fees_billed + misc_debits_billed - misc_credits_billed + hard_costs_billed + soft_costs_billed
                                + taxes_billed + late_charges_billed + retainer_billed), 0)
              FROM billing_detail WHERE matter_number = matternum AND date_of_bill <= asof)
         - (SELECT COALESCE(SUM(amount), 0) FROM cash_receipts WHERE matter_number = matternum AND date <= asof)
         = (SELECT COALESCE(SUM(fees_unpaid + hard_costs_unpaid + soft_costs_unpaid + taxes_unpaid + late_charges_unpaid
                                + retainer_unpaid + scheduled_flat_fee_unpaid), 0)
              FROM unpaid_invoice WHERE matter_number = matternum AND bill_date <= asof)
$$;

-- The client's last payment on a matter (the latest client payment row), within the user's matter
-- restriction and ethical wall (SQL on law3 as MATTERS, sent as sWhere). Called by 018
-- ManageMatterBillingActivity through Commands.Common.QueryAbacusSP:
-- CALL ...(:ClientNumber, :MatterNumber, :sWhere, 'result'); fetch all in "result".
CREATE OR REPLACE PROCEDURE sp_webapi_lastclientpayment(clientnumber text, matternumber text, swhere text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    OPEN result FOR EXECUTE
        'SELECT p.client_number, p.matter_number, p.invoice_number, p.payment_date, p.description,
                p.fees_paid + p.hard_costs_paid + p.soft_costs_paid + p.taxes_paid + p.late_charges_paid + p.retainer_paid
                + p.scheduled_flat_fee_paid + p.prior_balance_paid AS amount
           FROM post_client_payments p JOIN law3 MATTERS ON MATTERS.casenum = p.matter_number
          WHERE p.client_number = $1 AND p.matter_number = $2'
        || CASE WHEN btrim(COALESCE(swhere, '')) <> '' THEN ' AND ' || swhere ELSE '' END
        || ' ORDER BY p.payment_date DESC, p.unique_identifier DESC LIMIT 1'
        USING clientnumber, matternumber;
END
$$;
