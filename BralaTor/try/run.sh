#!/usr/bin/env bash
# A try of the document storage service (032), which must already be listening (README): makes the
# document index (sql/docstore.sql) in an Advantage stand-in file with two lawdocs rows and one LnkedDc
# row, hands the service its connection string (SCS), posts a text file and a .docx whole and a text in
# chunks, gets them back, deletes a document another row still links and one nothing else links, and
# shows SVER without a key and a wrong key refused.
set -euo pipefail
cd "$(dirname "$0")/.."
URL=${BRALATOR_URL:-http://127.0.0.1:5103}/api3/ALDocuments/firm1/data1
TRY=${BRALATOR_TRY_DIR:-/tmp/bralator-try}
BIN=bin/Debug/net48
KEY=bralator-try-key   # the key App.config's apikey setting holds, encrypted
rm -rf "$TRY" && mkdir -p "$TRY"

cs() { MONO_IOMAP=all csharp -r:$BIN/LorraTia.Common.dll -r:$BIN/Advantage.Data.Provider.dll -r:System.IO.Compression.dll -r:System.Data.dll -e "$1"; }
cs "var c = new Advantage.Data.Provider.AdsConnection(\"Data Source=$TRY/docs.add\"); c.Open();
  foreach (var s in System.Text.RegularExpressions.Regex.Replace(System.IO.File.ReadAllText(\"sql/docstore.sql\"), \"(?m)^--.*\$\", \"\").Split(';'))
    if (s.Trim().Length > 0) new Advantage.Data.Provider.AdsCommand(s, c).ExecuteNonQuery();
  new Advantage.Data.Provider.AdsCommand(\"insert into lawdocs (doc_name, full_path) values ('note.txt', 'C:\\\\docs\\\\note.txt'), ('letter.docx', 'C:\\\\docs\\\\letter.docx'), ('long.txt', 'C:\\\\docs\\\\long.txt')\", c).ExecuteNonQuery();
  new Advantage.Data.Provider.AdsCommand(\"insert into LnkedDc (filename) values ('C:\\\\docs\\\\note.txt')\", c).ExecuteNonQuery();
  using (var z = new System.IO.Compression.ZipArchive(System.IO.File.Create(\"$TRY/letter.docx\"), System.IO.Compression.ZipArchiveMode.Create))
  using (var w = new System.IO.StreamWriter(z.CreateEntry(\"word/document.xml\").Open()))
    w.Write(\"<w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main'><w:body><w:p><w:r><w:t>Dear client,</w:t></w:r></w:p><w:p><w:r><w:t>your documents are ready.</w:t></w:r></w:p></w:body></w:document>\");" > /dev/null
ENC=$(cs 'print(LorraTia.Common.HBCrypt.HB_CryptBase64("try-data-password", "<header-decryption-key>"));')
H=(-H "X-Api-Key: $KEY" -H "X-enc: $ENC" -H "Content-Type: application/json")
show() { echo "== $1"; shift; curl -s "$@"; echo; }
db() { sqlite3 "$TRY/docs.add" "$1"; }

show "SVER, no key" "$URL/SVER"
show "a wrong key is refused" -H "X-Api-Key: wrong" -H "X-enc: $ENC" "$URL/D1"
show "SCS: the index's connection string" "${H[@]}" -d "{\"db\":\"Data Source=$TRY/docs.add;User ID=<DBUSR>;Password=<DBPWD>\"}" "$URL/SCS"
show "post D1 (text) whole" "${H[@]}" -d "{\"name\":\"note.txt\",\"doc\":\"$(printf 'Meeting notes\r\nCall the court on Monday.' | base64 -w0)\"}" "$URL/D1"
show "post D2 (docx) whole" "${H[@]}" -d "{\"name\":\"letter.docx\",\"doc\":\"$(base64 -w0 "$TRY/letter.docx")\"}" "$URL/D2"
printf 'first chunk.second chunk' > "$TRY/long.txt"
show "post D3 chunk 1 of 2" "${H[@]}" -d "{\"name\":\"long.txt\",\"len\":24,\"chunkSize\":12,\"chunkNumber\":1,\"doc\":\"$(head -c12 "$TRY/long.txt" | base64 -w0)\"}" "$URL/D3"
show "post D3 chunk 2 of 2" "${H[@]}" -d "{\"name\":\"long.txt\",\"len\":24,\"chunkSize\":12,\"chunkNumber\":2,\"doc\":\"$(tail -c12 "$TRY/long.txt" | base64 -w0)\"}" "$URL/D3"
echo "== lawservice:"; db "select pk, doc_name, srctable, version, curver, hash, replace(body, char(13)||char(10), ' | ') from lawservice"
show "get D1" "${H[@]}" "$URL/D1"
show "get D2" "${H[@]}" "$URL/D2"
show "get D3 chunk 1" "${H[@]}" "$URL/D3/1"
show "get D3 chunk 2" "${H[@]}" "$URL/D3/2"
db "update LnkedDc set fk = (select fk from lawdocs where pk = 1)"
show "delete D1 (LnkedDc 1 still links it)" -X DELETE "${H[@]}" "$URL/D1"
show "get L1 (the link left)" "${H[@]}" "$URL/L1"
show "delete D2 (nothing else links it)" -X DELETE "${H[@]}" "$URL/D2"
echo "== rows left: lawdocs $(db 'select group_concat(pk) from lawdocs'), lawservice $(db 'select group_concat(pk) from lawservice'), history $(db 'select count(*) from lawservicehistory')"
echo "== files under the docs folder:"; find "$BIN/docs" -type f | sed "s#^$BIN/##"
