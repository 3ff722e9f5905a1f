@echo off
rem Placeholder of the package's SusBde.bat (not part of the product). The real file resets the AIS register
rem before the update; the stand-in cmd.exe prints these lines and runs none of them.
echo Resetting the AIS register
