/*
 * Contract to initialize logging from an assembly and its name.
 */
using System.Reflection;

namespace LanneVia.Interfaces
{
	public interface ILogService
	{
		void Initialize(Assembly assembly, string assemblyName);
	}
}
