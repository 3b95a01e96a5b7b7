#!/usr/bin/env bash
# Makes a firm for a try of the payment service (019) on this machine, with the payment-gateway
# stand-in (stubs/PaymentGateway) already listening: the registry values the service reads (in a
# registry of the try's own, MONO_REGISTRY_PATH), the company database apx_try (013's and 019's sql),
# system_setup for gateway 1.0 (arg 5) or 2.0 (arg 6, default), the lawsysini keys with the service
# enabled, and one PayNow request on the gateway with its local row. Prints the page that pays it.
set -euo pipefail
cd "$(dirname "$0")/../.."
PROVIDER=${1:-6}
TRY=${APX_TRY_DIR:-/tmp/apx-try}
GATEWAY=${GATEWAY_URL:-http://127.0.0.1:5110}
APP=${APP_ID:-lt-dev-application}
KEY=try-key
BIN=APX_Service/bin/Debug/net48
PSQL="psql -h 127.0.0.1 -U postgres -q -v ON_ERROR_STOP=1"
export MONO_REGISTRY_PATH=$TRY/registry

mkdir -p "$TRY/data/accounting"
printf '[APX]\nURL=%s\n' "$GATEWAY" > "$TRY/data/accounting/bolink.ini"
enc() { csharp -r:$BIN/TelbeFen.dll -e "print(TelbeFen.Common.CryptAES.Encrypt(\"$1\", \"$2\"));"; }
csharp -r:$BIN/TelbeFen.dll -e "var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(System.Environment.Is64BitOperatingSystem
    ? @\"SOFTWARE\WOW6432Node\MelveRex\v23\APXService\" : @\"SOFTWARE\MelveRex\v23\APXService\");
  k.SetValue(\"DataDir\", \"$TRY/data\"); k.SetValue(\"CID\", \"CUST-1\");
  k.SetValue(\"Key\", \"$(enc $KEY ENCRYPTION_KEY_PLACEHOLDER)\"); k.SetValue(\"Name\", \"$(enc apx_try ENCRYPTION_KEY_PLACEHOLDER)\"); k.Flush();"

field() { grep -o "\"$1\":\"[^\"]*\"" | head -1 | cut -d'"' -f4; }
if [ "$PROVIDER" = 5 ]; then
  TOKEN=$(curl -sf -H 'Content-Type: application/json' -d "{\"ApplicationIdentifier\":\"$APP\",\"CustomerIdentifier\":\"CUST-1\"}" \
    "$GATEWAY/api/merchantwebapi/v7/authentication/token" | field Item)
  PAYNOW=$(curl -sf -H "Authorization: Bearer $TOKEN" -H 'Content-Type: application/json' \
    -d '{"MerchantProfileId":"701","InvoiceId":"INV-1","Amount":7500,"HeaderTitle":"Lee Law"}' \
    "$GATEWAY/api/merchantwebapi/v7/paynow/paymentrequest" | field PayNowTokenId)
  TYPE=1.0
else
  TOKEN=$(curl -sf "$GATEWAY/dev/api/authenticate/get_token?applicationId=$APP" | field token)
  PAYNOW=$(curl -sf -H "Authorization: Bearer $TOKEN" -H 'Content-Type: application/json' \
    -d '{"merchantId":"M-APXN","amount":75,"invoiceId":"INV-1"}' "$GATEWAY/dev/api/merchantwebapi/create_paynow_token" | field payNowTokenId)
  TYPE=2.0
fi

$PSQL -d postgres -c "DROP DATABASE IF EXISTS apx_try WITH (FORCE)" -c "CREATE DATABASE apx_try"
$PSQL -d apx_try -f LorraTia.DataAccessLayer/sql/tables.sql -f APX_Service/sql/apxservice.sql
$PSQL -d apx_try -v provider="$PROVIDER" -v token="$TOKEN" -v appid="$(enc "$APP" $KEY)" -v apxnurl="$GATEWAY/dev" \
  -v paynow="$PAYNOW" -v type="$TYPE" <<'SQL'
INSERT INTO lawsysini (section, key, value) VALUES ('APXService', 'EnableService', 'True'),
  ('APXService', 'RecurringPaymentsEnabled', 'True'), ('APXService', 'RestartService', 'False'),
  ('APXService', 'PayNowUpdateStatusLastSuccess', ''), ('APXService', 'PayNowGetPaymentsLastSuccess', ''),
  ('APXService', 'RecurringPaymentsLastSuccess', '');
INSERT INTO system_setup (company_name, cpid1, cpid2, ccprovider, operatingdepositaccount, trustdepositaccount, paynowenabled,
  apx_status, apxurl, apx_token_cp, apx_merchant_id, apx_application_id, apx_operating_account_number, apxn_status, apxnurl,
  apxn_merchant_id)
VALUES ('Lee Law', 'CUST-1', 'HW-1', :provider, '1010', '1020', true, 2, 'https://gateway.example', :'token', '701', :'appid',
  '9001', 2, :'apxnurl', 'M-APXN');
INSERT INTO paynowtransactions (clientnumber, matternumber, invoicenumber, amount, paynowtokenid, paynowtype, expirydate)
VALUES ('C-1', 'M-1', 'INV-1', 75, :'paynow', :'type', CURRENT_DATE + 7);
SQL
echo "Firm ready (gateway $TYPE). Pay the request: curl -d AccountNumber=4111111111111111 $GATEWAY$([ "$TYPE" = 2.0 ] && echo /dev)/PayNow/$PAYNOW"
