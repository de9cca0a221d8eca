/*
 * Keeps routing-table entries in step with the networks reachable through configured gateways. The
 * constructor reads the metric, sampling interval and gateway names for a product; Start browses
 * each gateway from the host address, creates one Route per network and starts a timer. Each tick
 * refreshes the networks and adds, moves or removes table entries as interface addresses change.
 * Stop halts the timer, waits for a running tick, then deletes every entry, while AddPppEntry
 * separately adjusts routes through route.exe.
 */
using System;
using System.Collections.Generic;
using Omron.Alranor.Modules.SystemLibrary;
using System.Net;
using System.Threading;
using Omron.Alranor.Modules.IPRouting;
using System.Diagnostics;
using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{
    public class IPRouting
    {
        Timer timer;
        /// <summary>
        /// Metric and sampling interval (the timer period in milliseconds) come from the product's
        /// IPRouting settings and stay 0 when no settings match.
        /// </summary>
        int metric;
        int interval;
        NetworkBrowser browser;
        NetworkCollection networks;
        /// <summary>
        /// Maps each configured gateway name to the routes for its networks; Dictionary.Add makes a
        /// repeated gateway name throw in the constructor.
        /// </summary>
        Dictionary<string, List<Route>> list = new Dictionary<string, List<Route>>();

        public IPRouting( PppSettings setting, string product )
        {
            PppLogger.IPRouting.Trace( "Initilizing....." );

            this.timer = null;
            this.browser = null;
            this.list.Clear(); 

            int id = setting.Devices.GetIPRoutingId( product );
            // A negative id leaves the gateway map empty, so Start creates no browser and no
            // timer.
            if ( ( id >= 0 ) )
            {
                this.metric = setting.IPRoutings.IPRouting[id].Metric;
                this.interval = setting.IPRoutings.IPRouting[id].SamplingInterval;

                GatewaySetting[] gateways = setting.IPRoutings.IPRouting[id].Gateways;
                foreach ( GatewaySetting g in gateways )
                {
                    this.list.Add( g.Name, new List<Route>() );
                }  
            }

            PppLogger.IPRouting.Trace( "Initilized" );
        }

        public void Start( string hostIPAddress, string guestIPAddress )
        {
            PppLogger.IPRouting.Trace( "Starting....." );

            if ( this.list.Count > 0 )
            {
                 // generete Network Browser class
                 try
                 {
                    // A malformed host address string or a failing browser constructor is rethrown
                    // as a PppException, which also writes it to the event log.
                    this.browser = new NetworkBrowser( IPAddress.Parse( hostIPAddress ) );
                 }
                 catch ( Exception e )
                 {
                    this.browser = null;
                    throw new PppException( (uint)PppErrorSubCode.IpRouting, (uint)PppErrorDetail.CreateNetworksBrowser, Resources.IDS_E_NetworkBrowser, e );
                 }

                // Routes are created only here, one per network found at start with the guest as
                // source and the host as gateway; later ticks refill or refresh these same routes
                // and never change their count.
                foreach ( KeyValuePair<string, List<Route>> pair in this.list )
                {
                    // initialize Routing information
                    this.GetNetworks( pair.Key );
                    foreach ( INetwork network in this.networks )
                    {
                        pair.Value.Add( new Route() { Network = network } );
                    }
                    foreach ( Route rt in pair.Value )
                    {
                        rt.SourceIPAddress = IPAddress.Parse( guestIPAddress );
                        rt.GatewayIPAddress = IPAddress.Parse( hostIPAddress );
                    }
                }

                TimerCallback timerCallback = this.Execute;
                // The first tick runs one second after Start and then every interval milliseconds;
                // an interval of 0 makes the timer fire only once.
                this.timer = new Timer( timerCallback, null, 1000, this.interval );
            }

            PppLogger.IPRouting.Trace( "Started" );
        }

        public void Stop()
        {
            PppLogger.IPRouting.Trace( "Stopping....." );

            if ( this.timer != null )
            {
                using ( ManualResetEvent done = new ManualResetEvent( false ) )
                {
                    // Dispose(WaitHandle) returns true when the handle will be signaled after any
                    // running callback ends, so WaitOne keeps Stop from deleting entries while
                    // Execute may still add them.
                    if ( this.timer.Dispose( done ) )
                    {
                        done.WaitOne();
                    }
                }
                this.timer = null;
            } 

            // delet Routing information
            if ( this.browser != null )
            {
                // Entries are deleted only when Start created a browser, and each route list is
                // emptied so a later Start builds fresh routes.
                foreach ( KeyValuePair<string, List<Route>> pair in this.list )
                {
                    foreach ( Route rt in pair.Value )
                    {
                        this.DeleteEntry( rt );
                    }
                    pair.Value.Clear();
                }
                this.browser = null;
            }

             PppLogger.IPRouting.Trace( "Stopped" );
        }

        void Execute( object obj )
        {
            // update network information for each gateway
            foreach ( KeyValuePair<string, List<Route>> pair in this.list )
            {
                this.GetNetwork( pair.Key, pair.Value );
            }

            // update Routing information for each gateway
            foreach ( KeyValuePair<string, List<Route>> pair in this.list )
            {
                foreach ( Route rt in pair.Value )
                {
                    // A route whose Network is null, for instance after GetNetwork failed, is
                    // skipped until a later tick fills it.
                    if ( rt.Network != null )
                    {
                        try
                        {
                            if ( rt.Network.InterfaceAddress.Equals( "0.0.0.0" ) )
                            {
                                // for Ethernet CTRL Driver
                                if ( rt.DestinationIPAddress != null )
                                {
                                    this.DeleteEntry( rt );
                                    rt.DestinationIPAddress = null;
                                    rt.DestinationSubnet = null;
                                }
                            }
                            else
                            {
                                IPAddress address = IPAddress.Parse( rt.Network.InterfaceAddress );
                                IPAddress subnet = IPAddress.Parse( rt.Network.InterfaceSubnet );
                                IPAddress networkAddress = IPRoutingTable.ToNetworkAddress( address, subnet );
                                // A null destination means nothing was added yet, so the code goes
                                // straight to AddEntry, and a failed add keeps it null for a retry
                                // next tick. A ToNetworkAddress result equal to the recorded one
                                // only updates the stored address and mask; a different result
                                // deletes the old entry before adding the new one.
                                if ( rt.DestinationIPAddress != null )
                                {
                                     if ( rt.NetworkAddress.Equals( networkAddress ) )
                                     {
                                        // continue...
                                        rt.DestinationIPAddress = IPAddress.Parse( rt.Network.InterfaceAddress );
                                        rt.DestinationSubnet = IPAddress.Parse( rt.Network.InterfaceSubnet );
                                        continue;
                                     }
                                     // delete
                                     this.DeleteEntry( rt );
                                }
                                // add
                                this.AddEntry( rt, address, subnet, networkAddress );
                            }
                        }
                        catch ( Exception e )
                        {
                             PppLogger.IPRouting.TraceWarning( "Execute Error Message : " + e.Message );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the browser's networks for one gateway in the shared networks field; with no
        /// browser the field keeps its previous value.
        /// </summary>
        void GetNetworks( string gateway )
        {
            if ( this.browser != null )
            {
                 this.networks = this.browser.GetNetworks( gateway, true );
            }
        }

        /// <summary>
        /// If any route of the gateway lacks a Network, all are cleared and re-fetched, route i
        /// getting the collection's item i; otherwise each network is refreshed in place. With
        /// three routes and one null Network, all three are reassigned. Any exception clears every
        /// Network of the gateway so the next tick re-fetches.
        /// </summary>
        void GetNetwork( string gateway, List<Route> route )
        {
            try
            {
                bool init = false;
                foreach ( Route rt in route )
                {
                    if ( rt.Network == null )
                    {
                        init = true;
                        break;
                    }
                }

                if ( init )
                {
                    foreach ( Route rt in route )
                    {
                        rt.Network = null;
                    }

                    NetworkCollection collection = this.browser.GetNetworks( gateway, true );
                    for ( int i = 0; i < route.Count; i++ )
                    {
                        route[i].Network = collection.Item( i );
                    }
                }
                else
                {
                    foreach ( Route rt in route )
                    {
                        rt.Network.Refresh();
                    }
                }
            }
            catch ( Exception e )
            {
                foreach ( Route rt in route )
                {
                    rt.Network = null;
                }
                PppLogger.IPRouting.TraceWarning( "GetNetwork(" + gateway + ") Error Message : " + e.Message );
            }
        }

        /// <summary>
        /// Records destination, mask and network address only after the table call succeeds, so a
        /// failed add leaves the route unchanged.
        /// </summary>
        void AddEntry( Route route, IPAddress address, IPAddress subnet , IPAddress networkAddress )
        {
            try
            {
                IPRoutingTable.AddEntry( address, subnet, route.GatewayIPAddress, route.SourceIPAddress, this.metric );
               
                route.DestinationIPAddress = address;
                route.DestinationSubnet = subnet;
                route.NetworkAddress = networkAddress;
            }
            catch ( Exception e )
            {
                PppLogger.IPRouting.TraceWarning( "AddEntry Error Message : " + e.Message );
            }
        }

        /// <summary>
        /// Removes the entry named by the recorded destination and mask plus the route's gateway
        /// and source; it does not clear those fields, which callers clear or overwrite.
        /// </summary>
        void DeleteEntry( Route route )
        {
            try
            {
                IPRoutingTable.DeleteEntry( route.DestinationIPAddress, route.DestinationSubnet, route.GatewayIPAddress, route.SourceIPAddress );
            }
            catch ( Exception e )
            {
                PppLogger.IPRouting.TraceWarning( "DeleteEntry Error Message : " + e.Message );
            }
        }

        public static void AddPppEntry( IPAddress src, IPAddress dst )
        {
            PppLogger.IPRouting.Trace( "AddPppEntry Starting....." );

            string arg = "delete 192.168.255.0";
            ExecuteRouteCommand( arg );

            uint index = IPRoutingTable.GetInterfaceIndex( dst );
            arg = "add " + src.ToString() + " mask 255.255.255.255 0.0.0.0 if " + index;
            ExecuteRouteCommand( arg );

            PppLogger.IPRouting.Trace( "AddPppEntry Started." );
        }

        /// <summary>
        /// Starts route.exe with no shell or window and waits up to one second; a later finish is
        /// only logged, the exit code is not read, and a start failure is logged rather than
        /// thrown.
        /// </summary>
        static void ExecuteRouteCommand( String arg )
        {
            try
            {
                // 外部アプリケーションを起動する情報
                ProcessStartInfo info = new ProcessStartInfo();
                // アプリケーションファイル名
                info.FileName = "route.exe";
                // シェル機能は使用なし
                info.UseShellExecute = false;
                // ウィンドウは非表示
                info.CreateNoWindow = true;
                info.Arguments = arg;
                PppLogger.IPRouting.Trace( info.FileName + " " + info.Arguments );
                // 外部アプリケーションの起動
                using ( Process process = Process.Start( info ) )
                {
                    // タイムアウト
                    if ( !process.WaitForExit( 1000 ) )
                    {
                        PppLogger.IPRouting.TraceWarning( "ExecuteRouteCommand : route.exe failed." );
                    }
                }
            }
            catch ( Exception e )
            {
               PppLogger.IPRouting.TraceWarning( "ExecuteRouteCommand Error Message : " + e.Message );
            }
        }

        /// <summary>
        /// Per-network record: Network comes from the browser, source and gateway are fixed at
        /// Start, and destination, subnet and network address describe the entry currently in the
        /// table.
        /// </summary>
        class Route
        {
            public INetwork Network { get; set; }
            public IPAddress DestinationIPAddress { get; set; }
            public IPAddress DestinationSubnet { get; set; }
            public IPAddress SourceIPAddress { get; set; }
            public IPAddress GatewayIPAddress { get; set; }
            public IPAddress NetworkAddress { get; set; }
        }
    }
}
