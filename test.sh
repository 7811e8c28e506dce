#!/usr/bin/env bash
# Builds everything and runs all tests, after setup.sh has installed and started what they need.
set -e
cd "$(dirname "$0")"
bash setup.sh
dotnet build 001_News/AbpHostExample
dotnet test 001_News/test
dotnet build 002_IISListenerService/test
# Mono gives the machine's network addresses for its host name; with only loopback in a network
# namespace of its own, the service listens on 127.0.0.1.
MONO_IOMAP=all unshare -n sh -c 'ip link set lo up && mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" 002_IISListenerService/test/bin/Debug/net48/IISListenerService.Tests.dll'
