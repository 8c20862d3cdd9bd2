#!/usr/bin/env bash
# Builds everything and runs all tests under Mono (WinForms under Xvfb).
# Usage: ./test.sh [xunit.console options, e.g. -class Tests.XmlTests]
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Security.slnx -nologo -v q
export MONO_IOMAP=all
export MONO_PATH="$PWD/bin/fx${MONO_PATH:+:$MONO_PATH}"
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$(mktemp -d)}"
[ -x stubs/mail/mailserver.sh ] && stubs/mail/mailserver.sh start
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" bin/Tests.dll -parallel none "$@"
