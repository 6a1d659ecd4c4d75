#!/usr/bin/env bash
# Builds everything, starts the programs (start.sh) and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Lansaren.sln
bash start.sh
trap 'bash start.sh stop' EXIT
dotnet test Lansaren.sln --no-build
