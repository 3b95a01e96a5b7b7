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

-- A matter's billing activity: its bills (billing_detail, by amount and in all, as 025
-- GetUnpaidInvoices reckons an invoice), its receipts (cash_receipts) and the balance, for each
-- accounting matter (matters) within the user's matter restriction and ethical wall (sWhere, on
-- law3 as MATTERS). A blank matter or client number (sent as ' ') means all. Called by 018
-- ManageMatterBillingActivity through Commands.Common.QueryAbacusSP:
-- CALL ...(:MatterNumber, :ClientNumber, :sWhere, 'result'); fetch all in "result".
CREATE OR REPLACE PROCEDURE sp_webapi_mba(matternumber text, clientnumber text, swhere text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    OPEN result FOR EXECUTE
        'SELECT m.client_number, m.matter_number, MATTERS.matter, COALESCE(b.fees_billed, 0) AS fees_billed,
                COALESCE(b.hard_costs_billed, 0) AS hard_costs_billed, COALESCE(b.soft_costs_billed, 0) AS soft_costs_billed,
                COALESCE(b.taxes_billed, 0) AS taxes_billed, COALESCE(b.late_charges_billed, 0) AS late_charges_billed,
                COALESCE(b.retainer_billed, 0) AS retainer_billed, COALESCE(b.misc_billed, 0) AS misc_billed,
                COALESCE(b.billed, 0) AS billed, COALESCE(r.receipts, 0) AS receipts,
                COALESCE(b.billed, 0) - COALESCE(r.receipts, 0) AS balance, b.last_bill_date, r.last_receipt_date
           FROM matters m JOIN law3 MATTERS ON MATTERS.casenum = m.matter_number
           LEFT JOIN (SELECT matter_number, SUM(fees_billed) AS fees_billed, SUM(hard_costs_billed) AS hard_costs_billed,
                             SUM(soft_costs_billed) AS soft_costs_billed, SUM(taxes_billed) AS taxes_billed,
                             SUM(late_charges_billed) AS late_charges_billed, SUM(retainer_billed) AS retainer_billed,
                             SUM(misc_debits_billed - misc_credits_billed) AS misc_billed,
                             SUM(fees_billed + misc_debits_billed - misc_credits_billed + hard_costs_billed + soft_costs_billed
                                 + taxes_billed + late_charges_billed + retainer_billed) AS billed, MAX(date_of_bill) AS last_bill_date
                        FROM billing_detail GROUP BY matter_number) b ON b.matter_number = m.matter_number
           LEFT JOIN (SELECT matter_number, SUM(amount) AS receipts, MAX(date) AS last_receipt_date
                        FROM cash_receipts GROUP BY matter_number) r ON r.matter_number = m.matter_number
          WHERE ($1 IS NULL OR m.matter_number = $1) AND ($2 IS NULL OR m.client_number = $2)'
        || CASE WHEN btrim(COALESCE(swhere, '')) <> '' THEN ' AND ' || swhere ELSE '' END
        || ' ORDER BY m.client_number, m.matter_number'
        USING NULLIF(btrim(matternumber), ''), NULLIF(btrim(clientnumber), '');
END
$$;

-- The client's unpaid invoices on a matter (unpaid_invoice; what each still owes, as
-- arinsyncwithunpaidinv adds it up) with their age in days, within the user's matter restriction
-- and ethical wall (sWhere, on law3 as MATTERS). A blank client or matter number means all.
-- Called by 018 ManageMatterBillingActivity through Commands.Common.QueryAbacusSP:
-- CALL ...(:ClientNumber, :MatterNumber, :sWhere, 'result'); fetch all in "result".
CREATE OR REPLACE PROCEDURE sp_webapi_araging(clientnumber text, matternumber text, swhere text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    OPEN result FOR EXECUTE
        'SELECT u.client_number, u.matter_number, MATTERS.matter, u.invoice_number, u.bill_date,
                current_date - u.bill_date AS age,
                u.fees_unpaid + u.hard_costs_unpaid + u.soft_costs_unpaid + u.taxes_unpaid + u.late_charges_unpaid
                + u.retainer_unpaid + u.scheduled_flat_fee_unpaid AS unpaid
           FROM unpaid_invoice u JOIN law3 MATTERS ON MATTERS.casenum = u.matter_number
          WHERE ($1 IS NULL OR u.client_number = $1) AND ($2 IS NULL OR u.matter_number = $2)'
        || CASE WHEN btrim(COALESCE(swhere, '')) <> '' THEN ' AND ' || swhere ELSE '' END
        || ' ORDER BY u.client_number, u.matter_number, u.bill_date, u.invoice_number'
        USING NULLIF(btrim(clientnumber), ''), NULLIF(btrim(matternumber), '');
END
$$;

-- A matter's time tickets, billed (billing status B) or not (any other; a new ticket is U), of a time
-- keeper, dated from/to (days, both included), within the user's matter restriction and ethical wall
-- (sWhere, on law3 as MATTERS). A blank argument means all. Opened by the two procedures below.
CREATE OR REPLACE PROCEDURE webapi_timetickets(billed boolean, swhere text, fromdate text, todate text, timekeeper text, matternumber text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    OPEN result FOR EXECUTE
        'SELECT t.unique_identifier, t.ticket_number, t.date, t.timekeeper, t.client_number, t.matter_number, MATTERS.matter,
                t.hours, t.nonbillable_hours, t.type, t.task_code, t.activity_code, t.billing_status, t.invoice_number,
                t.flat_rate_amount, t.text
           FROM time_tickets t JOIN law3 MATTERS ON MATTERS.casenum = t.matter_number
          WHERE (t.billing_status = ''B'') = $5 AND ($1 IS NULL OR t.date >= $1) AND ($2 IS NULL OR t.date < $2 + 1)
            AND ($3 IS NULL OR t.timekeeper = $3) AND ($4 IS NULL OR t.matter_number = $4)'
        || CASE WHEN btrim(COALESCE(swhere, '')) <> '' THEN ' AND ' || swhere ELSE '' END
        || ' ORDER BY t.date, t.ticket_number'
        USING NULLIF(btrim(fromdate), '')::date, NULLIF(btrim(todate), '')::date, NULLIF(btrim(timekeeper), ''), NULLIF(btrim(matternumber), ''), billed;
END
$$;

-- The billed and the not billed time tickets. Called by 018 ManageMatterBillingActivity through
-- Commands.Common.QueryAbacusSP:
-- CALL ...(:sWhere, :FromDate, :ToDate, :Timekeeper, :MatterNumber, 'result'); fetch all in "result".
CREATE OR REPLACE PROCEDURE sp_webapi_billedtimetickets(swhere text, fromdate text, todate text, timekeeper text, matternumber text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    CALL webapi_timetickets(true, swhere, fromdate, todate, timekeeper, matternumber, result);
END
$$;

CREATE OR REPLACE PROCEDURE sp_webapi_unbilledtimetickets(swhere text, fromdate text, todate text, timekeeper text, matternumber text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    CALL webapi_timetickets(false, swhere, fromdate, todate, timekeeper, matternumber, result);
END
$$;
