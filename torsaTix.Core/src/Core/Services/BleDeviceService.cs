/*
 * Holds shared device state: a reactive list of item view models, Modbus RTU devices keyed by
 * Guid, reading collections keyed by string, a per-IP cache of TCP sockets, and a SQLite store.
 * The properties return the live dictionaries rather than copies, so any caller's additions or
 * removals are seen by every holder of this service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ReactiveUI.Legacy;
using torsaTix.Core.ViewModels;
using torsaTix.Modbus;
using torsaTix.Sqlite;
using torsaTix.Model;
using torsaTix.Tcp;

namespace torsaTix.Core.Services
{
    public class BleDeviceService : IBleDeviceService
    {
        public ReactiveList<ItemViewModel> BleDevices { get; } = new ReactiveList<ItemViewModel>();
        private readonly Dictionary<Guid, ModbusRtuDevice> _bleModbuses = new Dictionary<Guid, ModbusRtuDevice> ();

        private readonly Dictionary<string, ObservableCollection<ReadingPoint>> _probeReadings = new Dictionary<string, ObservableCollection<ReadingPoint>>();
        private Dictionary<string, TcpSocket> _tcpSockets;
        private SqliteData _sqliteData;

        public BleDeviceService()
        {
            _tcpSockets = new Dictionary<string, TcpSocket>();
            // The SQLite store is rooted in the user's documents folder, resolved once at
            // construction.
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            _sqliteData = new SqliteData(documentsPath);
        }

        public Dictionary<Guid, ModbusRtuDevice> BleModbuses
        {
            get => _bleModbuses;
        }

        public Dictionary<string, ObservableCollection<ReadingPoint>> ProbeReadings
        {
            get => _probeReadings;
        }

        public torsaTix.Sqlite.SqliteData SqliteData
        {
            get => _sqliteData;
        }

        public TcpSocket GetTcpSocket(string ip, int port)
        {
            TcpSocket socket = null;
            // The cache key is the ip alone, so a later call with the same ip but another port
            // returns the socket built with the first port.
            if (!_tcpSockets.TryGetValue(ip, out socket))
            {
                socket = new TcpSocket(ip, port);
                _tcpSockets[ip] = socket;
            }
            return socket;
        }

        public Probe DiagnosisProbe { get; set; }

    }
}
