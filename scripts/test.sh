#!/usr/bin/env bash
# Builds the solution and runs its tests, with MariaDB and the stand-ins in place.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/services.sh"
dotnet test "$root/Security.sln" -nologo
