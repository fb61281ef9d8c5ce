#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1,14330, then the API on http://127.0.0.1:5080.
set -euo pipefail
cd "$(dirname "$0")"
# Triple DES key and IV for the stored ERP passwords (this machine's own; set them to the ERP's where one is shared)
export JALRETRO_TRIPLEDES_KEY="${JALRETRO_TRIPLEDES_KEY:-E7LJkTYvI7mztnSf7dU5JIjWQEu7xYZx}" JALRETRO_TRIPLEDES_IV="${JALRETRO_TRIPLEDES_IV:-zTz+denCwR0=}"
hosts="api.license.example license-portal.example ftp.updates.example api.certportal.example api.sep.example sandbox-api.sep.example submit.sep.example sandbox-submit.sep.example"
grep -q "api.license.example" /etc/hosts 2>/dev/null || echo "127.0.0.1 $hosts" >> /etc/hosts || true
dotnet build stubs/SqlServer/SqlServerStandIn.csproj -v q -nologo
mkdir -p sqldata
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll 14330 ./sqldata > sqldata/standin.log 2>&1 &
standin=$!
trap 'kill $standin 2>/dev/null || true' EXIT
for _ in $(seq 60); do (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 1; done
# the ERP stand-in database (GalsaRoDemo) from stubs/GalsaRo, afresh
dotnet run --project stubs/GalsaRo -- 14330
dotnet run --project 002_JalreTroWebAPI --urls http://127.0.0.1:5080
