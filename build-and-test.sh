#!/usr/bin/env bash
# Installs what a new machine lacks, builds everything and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update
    apt-get install -y mono-devel
fi
dotnet build Backend.sln
MONO_IOMAP=all dotnet test Backend.sln --no-build
