@rem Stand-in for the product's installer: records its own folder as InstallPath, and Version 1.0.
@echo off
reg add "HKLM\SOFTWARE\AutorunSample" /v InstallPath /t REG_SZ /d "%~dp0." /f
reg add "HKLM\SOFTWARE\AutorunSample" /v Version /t REG_SZ /d 1.0 /f
pause
