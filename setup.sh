#!/usr/bin/env bash
# Installs from Debian what this machine lacks to build and test the project: Mono, Xvfb, PostgreSQL.
set -euo pipefail
need=()
command -v mono >/dev/null 2>&1 || need+=(mono-complete)
command -v mono-service >/dev/null 2>&1 || need+=(mono-complete)
command -v xvfb-run >/dev/null 2>&1 || need+=(xvfb xauth)
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends $(printf '%s\n' "${need[@]}" | sort -u) >/dev/null
fi
command -v dotnet >/dev/null || { echo "setup: the .NET SDK (dotnet) is missing" >&2; exit 1; }
echo "setup: mono $(mono --version | head -1 | awk '{print $5}'), postgresql $(ls /usr/lib/postgresql), dotnet $(dotnet --version)"
