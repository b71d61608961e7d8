#!/usr/bin/env bash
# Builds the solution and runs every test project.
set -e
cd "$(dirname "$0")"
dotnet build Security.sln
dotnet test Security.sln --no-build
