# make test: builds the stand-ins, the program and the tests, then runs the tests under Xvfb.
# make run:  builds, then starts the program (add ARGS=/autorun to listen at once).
NUGET = $(shell dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')
XUNIT = $(NUGET)xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
EXE = $(CURDIR)/src/midonet/bin/Debug/net48/midonet.exe

build:
	$(MAKE) -C stubs
	dotnet build tests/midonet.Tests.csproj

test: build
	cd tests/bin/Debug/net48 && xvfb-run -a mono $(XUNIT) midonet.Tests.dll -noshadow -parallel none

run: build
	mono $(EXE) $(ARGS)

.PHONY: build test run
