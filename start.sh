#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1,14330, the SMTP stand-in (stubs/Smtp) on
# 127.0.0.1:2525 (each mail a file in ./maildata), the update server stand-in (stubs/Ftp) on port 21,
# the HTTPS stand-in (stubs/Https) on port 443, then the API on http://127.0.0.1:5080.
set -euo pipefail
cd "$(dirname "$0")"
# Triple DES key and IV for the stored ERP passwords (this machine's own; set them to the ERP's where one is shared)
export JALRETRO_TRIPLEDES_KEY="${JALRETRO_TRIPLEDES_KEY:-E7LJkTYvI7mztnSf7dU5JIjWQEu7xYZx}" JALRETRO_TRIPLEDES_IV="${JALRETRO_TRIPLEDES_IV:-zTz+denCwR0=}"
hosts="api.license.example license-portal.example ftp.updates.example api.certportal.example api.sep.example sandbox-api.sep.example submit.sep.example sandbox-submit.sep.example api.einvoice.example"
for h in $hosts; do grep -qE "[[:space:]]${h//./\\.}([[:space:]]|$)" /etc/hosts 2>/dev/null || echo "127.0.0.1 $h" >> /etc/hosts || true; done
bash stubs/Https/make-cert.sh $hosts
dotnet build stubs/SqlServer/SqlServerStandIn.csproj -v q -nologo
dotnet build stubs/Smtp/SmtpStandIn.csproj -v q -nologo
dotnet build stubs/Ftp/FtpStandIn.csproj -v q -nologo
dotnet build stubs/Https/HttpsStandIn.csproj -v q -nologo
mkdir -p sqldata
pids=""
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll 14330 ./sqldata > sqldata/standin.log 2>&1 & pids="$pids $!"
dotnet stubs/Smtp/bin/Debug/net10.0/SmtpStandIn.dll 2525 ./maildata > sqldata/smtp.log 2>&1 & pids="$pids $!"
dotnet stubs/Ftp/bin/Debug/net10.0/FtpStandIn.dll 21 > sqldata/ftp.log 2>&1 & pids="$pids $!"
dotnet stubs/Https/bin/Debug/net10.0/HttpsStandIn.dll 443 > sqldata/https.log 2>&1 & pids="$pids $!"
trap 'kill $pids 2>/dev/null || true' EXIT
for port in 14330 2525 21 443; do for _ in $(seq 60); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 1; done; done
# the ERP stand-in database (GalsaRoDemo) from stubs/GalsaRo, loaded on the first start
[ -e sqldata/GalsaRoDemo.db ] || dotnet run --project stubs/GalsaRo -- 14330
dotnet run --project JalreTroWebAPI --urls http://127.0.0.1:5080
