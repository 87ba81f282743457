/*
 * Contract for a heartbeat watchdog that is started and stopped around a child process.
 */
namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;

public interface IKeepaliveManager
{
	void Start();
	void Stop();
	string GetKeepAliveFD();
}
