# Builds the stand-ins of stubs/, the eight parts and the tests; runs the tests or the program under Mono.
STUBS = $(CURDIR)/stubs/bin
export LD_LIBRARY_PATH := $(STUBS)$(if $(LD_LIBRARY_PATH),:$(LD_LIBRARY_PATH))

# Mono's file dialog shows an error instead of the files when the home folder has no Desktop.
build:
	mkdir -p $(HOME)/Desktop
	$(MAKE) -C stubs
	dotnet build tests/Tests.csproj

# The tests run in a network namespace of their own that has only the loopback interface, and with a
# home folder of their own (Mono keeps the registry in ~/.mono).
test: build
	rm -rf tests/bin/home && mkdir -p tests/bin/home/Desktop
	HOME=$(CURDIR)/tests/bin/home LD_PRELOAD=$(STUBS)/libmodemsig.so unshare -n sh -c 'ip link set lo up && xvfb-run -a -s "-screen 0 1280x1024x24" mono tests/bin/Debug/xunit.console.exe tests/bin/Debug/Tests.dll -noshadow -parallel none'

run: build
	LD_PRELOAD=$(STUBS)/libmodemsig.so mono ZaldeVan/bin/Debug/ZaldeVan.exe

.PHONY: build test run
