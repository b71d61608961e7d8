#!/usr/bin/env bash
# Builds the solution and runs every test project. The Dashboard's tests get moto_server, a display
# and a temp folder of their own (TMPDIR, XDG_DATA_HOME), all stopped or removed after.
set -e
cd "$(dirname "$0")"
dotnet build Security.sln
work=$(mktemp -d)
. ./services.sh "$work"
trap 'kill "${pids[@]}" 2>/dev/null || true; rm -rf "$work"' EXIT
TMPDIR=$work XDG_DATA_HOME=$work dotnet test Security.sln --no-build
