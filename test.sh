#!/usr/bin/env bash
# Builds Enterprise.sln, starts PostgreSQL on 127.0.0.1 for the tests, runs every tests/*.Tests
# assembly under Mono with xunit.runner.console, and ends with one line "N passed, N failed".
#   bash test.sh             build and test
#   bash test.sh --start-db  only start the database (for the README's start commands)
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
PGPORT=${PGPORT:-5432}
PGDATA=${PGDATA_DIR:-/tmp/lorratia-pg}

start_pg() {
  local bin; bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
  if "$bin/pg_isready" -h 127.0.0.1 -p "$PGPORT" -q 2>/dev/null; then return 0; fi
  local run=(); [ "$(id -u)" = 0 ] && run=(runuser -u postgres --)
  if [ ! -f "$PGDATA/PG_VERSION" ]; then
    mkdir -p "$PGDATA"; [ "$(id -u)" = 0 ] && chown postgres "$PGDATA"
    "${run[@]}" "$bin/initdb" -D "$PGDATA" -U postgres --auth=trust -E UTF8 >/dev/null
  fi
  "${run[@]}" "$bin/pg_ctl" -D "$PGDATA" -l "$PGDATA/server.log" -w \
    -o "-h 127.0.0.1 -p $PGPORT -k /tmp" start >/dev/null || { cat "$PGDATA/server.log"; return 1; }
}

if [ "${1:-}" = "--start-db" ]; then start_pg; exit $?; fi

dotnet build Enterprise.sln -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
start_pg || { echo "0 passed, 1 failed"; exit 1; }

runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
wrap=(); command -v xvfb-run >/dev/null && wrap=(xvfb-run -a)
passed=0; failed=0
mkdir -p .tmp; : > .tmp/failed.txt
for dll in tests/*.Tests/bin/Debug/net48/*.Tests.dll; do
  [ -f "$dll" ] || continue
  name=$(basename "$dll" .dll)
  echo "== $name"
  "${wrap[@]}" timeout 900 mono "$runner" "$dll" -noshadow -xml ".tmp/$name.xml" || true
  if [ -f ".tmp/$name.xml" ]; then
    p=$(grep -o '<assembly [^>]*' ".tmp/$name.xml" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*' | awk '{s+=$1} END {print s+0}')
    f=$(grep -o '<assembly [^>]*' ".tmp/$name.xml" | grep -oE ' (failed|errors)="[0-9]*"' | grep -o '[0-9]*' | awk '{s+=$1} END {print s+0}')
    passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
    awk '/ result="Fail"/ { split($0, a, "\""); print "failed: " a[2]; m = 1 } m { print } /<\/message>/ { m = 0 }' \
      ".tmp/$name.xml" | grep -v '<test ' >> .tmp/failed.txt
    rm -f ".tmp/$name.xml"
  else
    echo "$name: no result" | tee -a .tmp/failed.txt; failed=$((failed + 1))
  fi
done
cat .tmp/failed.txt
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
