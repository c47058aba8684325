@rem Stand-in for the product: says that it started, and in which folder.
@echo off
echo The product started in %CD%
pause
