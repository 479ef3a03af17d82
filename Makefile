# Builds WindowsWhere.exe and the desktop stand-ins in stubs/.
# make run: starts the program on $DISPLAY. make test: runs the tests under Xvfb.
EXE = bin/Debug/WindowsWhere.exe
TESTS = bin/Debug/WindowsWhere.Tests.dll
STUBS = stubs/libuser32.so stubs/explorer
RUNKEY = .mono/registry/CurrentUser/software/microsoft/windows/currentversion/run

$(EXE): WindowsWhere.csproj src/*.cs src/ProgramForm.resx src/WindowsWhere.ico
	xbuild /nologo /verbosity:quiet WindowsWhere.csproj

stubs/libuser32.so: stubs/user32.c
	gcc -shared -fPIC -o $@ $< -lX11 -lpthread

stubs/explorer: stubs/explorer.c
	gcc -o $@ $< -lX11

$(TESTS): tests/*.cs $(EXE)
	mcs -nologo -target:library -out:$@ -r:$(EXE) -r:System.Windows.Forms -r:System.Drawing -r:System.Xml -r:System.Xml.Linq \
		-r:/usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll tests/*.cs

run: $(EXE) $(STUBS)
	mkdir -p "$(HOME)/$(RUNKEY)"
	LD_LIBRARY_PATH=$(CURDIR)/stubs mono $(EXE)

test: $(TESTS) $(STUBS)
	home=$$(mktemp -d) && mkdir -p "$$home/$(RUNKEY)" && \
	HOME=$$home XDG_CONFIG_HOME=$$home/.config LD_LIBRARY_PATH=$(CURDIR)/stubs \
		timeout 600 xvfb-run -a -s "-screen 0 1280x1024x24" nunit-console -nologo -noresult $(TESTS); \
	status=$$?; rm -rf "$$home"; exit $$status

.PHONY: run test
