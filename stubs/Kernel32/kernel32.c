/*
 * Stand-in for Windows' Kernel32.dll console calls made by WMCfgUpgradeTool (006) under Mono:
 * AttachConsole and AllocConsole. A Linux process already writes to the terminal (or pipe)
 * that started it, so there is no console to attach or allocate and both calls succeed.
 * Built by 006's project into its output as libkernel32.so and mapped with a dllmap in
 * WMCfgUpgradeTool.exe.config.
 */

int AttachConsole(unsigned int dwProcessId)
{
	(void)dwProcessId;
	return 1;
}

int AllocConsole(void)
{
	return 1;
}
