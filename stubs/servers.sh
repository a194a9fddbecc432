#!/usr/bin/env bash
# Starts the stand-in servers in the background unless they already answer:
# Azurite's blob service on 127.0.0.1:10000 and the backend on 127.0.0.1:5080 (logs and data in stubs/.run).
set -euo pipefail
cd "$(dirname "$0")"
up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
[ -d node_modules ] || npm ci --no-audit --no-fund
mkdir -p .run
if ! up 10000; then
  nohup npx azurite-blob --blobHost 127.0.0.1 --blobPort 10000 -l .run/azurite --skipApiVersionCheck --loose >.run/azurite.log 2>&1 &
fi
if ! up 5080; then
  dotnet build Backend -nologo -v q >/dev/null
  (cd .run && nohup dotnet ../Backend/bin/Debug/net10.0/Backend.dll >backend.log 2>&1 &)
fi
for _ in $(seq 90); do
  if up 10000 && up 5080; then exit 0; fi
  sleep 1
done
echo "servers did not start: see stubs/.run/*.log" >&2
exit 1
