#!/bin/bash
# Builds everything: the Win32 stand-in library (stubs/win32), the program with its other
# stand-ins (stubs/System.Management, stubs/mono-webkit) and the tests.
set -e
cd "$(dirname "$0")"
(cd stubs/win32 && gcc -shared -fPIC -O2 -o libmibenowin32.so win32.c -lX11)
dotnet build tests/mibeno.Tests/mibeno.Tests.csproj -nologo -v quiet
