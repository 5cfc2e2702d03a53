/*
 * Interface for listing Wi-Fi networks, connecting by SSID or network id, and reading the current
 * SSID with an integer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace alraBex.Services;

public interface IWifiManager
{
    Task<List<string>> GetWifiNetworks();
    bool ConnectToNetwork(string ssid, string password);
    bool ConnectToNetwork(int netId, bool disableOthers);
    Tuple<string, int> GetCurrentSSID();
}
