#!/usr/bin/env bash
# Test command: builds and starts all that the tests need (start.sh), then runs the SOAP tests.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
bash "$ROOT/start.sh"
dotnet test "$ROOT/tests/WebService1.Tests"
