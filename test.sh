#!/usr/bin/env bash
# Builds everything and runs all tests, after setup.sh has installed and started what they need.
set -e
cd "$(dirname "$0")"
bash setup.sh
dotnet build 001_News/AbpHostExample
dotnet test 001_News/test
