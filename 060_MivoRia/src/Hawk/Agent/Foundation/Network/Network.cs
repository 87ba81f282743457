/*
 * Declares an empty Network class whose constructor does nothing and holds no state.
 */
using System.Net.NetworkInformation;


namespace MivoRia.Hawk.Agent.Foundation.Network {
	public class Network {
		public Network() {

		}
	}
}
