#!/usr/bin/env bash
# Makes a self-signed signing certificate for tries of the OAuth token service and writes it
# (base64 PFX, password from SigningCertificatePassword) into the built LorraTia.exe.config.
# Usage: bash LorraTia/make-signing-cert.sh [path/to/LorraTia.exe.config]
set -euo pipefail
cfg="${1:-$(dirname "$0")/bin/Debug/net48/LorraTia.exe.config}"
pw=$(sed -n 's/.*key="SigningCertificatePassword" value="\([^"]*\)".*/\1/p' "$cfg")
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=lorratia-oauth-try \
  -keyout "$tmp/k.pem" -out "$tmp/c.pem" 2>/dev/null
# 3DES/SHA1 PKCS#12: the form Mono reads.
openssl pkcs12 -export -in "$tmp/c.pem" -inkey "$tmp/k.pem" -out "$tmp/s.pfx" -passout "pass:$pw" \
  -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
b64=$(base64 -w0 "$tmp/s.pfx")
sed -i "s|key=\"SigningCertificate\" value=\"[^\"]*\"|key=\"SigningCertificate\" value=\"$b64\"|" "$cfg"
echo "signing certificate written to $cfg"
