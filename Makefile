# Builds everything (the C# solution, and the native stand-ins in stubs/native through
# ArenaCommon's build) and runs the tests, or the example, under mono and xvfb.
TESTS = tests/bin/Debug/net48
EXAMPLE = example/bin/Debug/net48

build:
	dotnet build Arena.sln

test: build
	cd $(TESTS) && xvfb-run -a mono xunit.console.exe ArenaTests.dll -noshadow

example: build
	cd $(EXAMPLE) && xvfb-run -a mono ArenaExample.exe

.PHONY: build test example
