#!/usr/bin/env bash
# Starts the Identity API on http://127.0.0.1:5080 with MariaDB, the schema, seed.sql and the
# stand-ins in place. The API makes the schema when it starts; seed.sql is applied once it listens.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/services.sh"

api="$root/IdentityApplication/src/Identity/Api"
dotnet build "$api/IdentityApi.csproj" -c Release -v q -nologo
mkdir -p "$api/wwwroot/TenantLogos"
cd "$api"
dotnet run --no-build -c Release --urls http://127.0.0.1:5080 &
api_pid=$!
trap 'kill $api_pid 2>/dev/null' INT TERM
for _ in $(seq 120); do
    curl -s -o /dev/null http://127.0.0.1:5080/ && break
    kill -0 $api_pid 2>/dev/null || exit 1
    sleep 1
done
mariadb Identity < "$root/IdentityApplication/seed.sql"
echo "Identity API ready on http://127.0.0.1:5080 (super admin: superadmin / Admin@12345)"
wait $api_pid
