#!/usr/bin/env bash
# Part of the HTTPS stand-in: makes its self-signed certificate for the host names given as arguments
# (certs/standin.crt and .key beside this file) and adds it to this machine's trusted certificates.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p certs
san=$(printf 'DNS:%s,' "$@"); san=${san%,}
openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=JalreTro HTTPS stand-in" \
    -addext "subjectAltName=$san" -keyout certs/standin.key -out certs/standin.crt 2>/dev/null
cp certs/standin.crt /usr/local/share/ca-certificates/jalretro-https-standin.crt
update-ca-certificates > /dev/null
