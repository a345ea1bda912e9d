using System;
using System.Linq;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.MixedReality.WebRTC;
using static Microsoft.MixedReality.WebRTC.DataChannel;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class ErrorVisitor
    {

        public string ErrorMessage { get; set; }
        public DateTime? _StartHubTime { get; set; }
        public DateTime? _EndHubTime { get; set; }
        public DateTime?[] _DataChannelCloseTime { get; set; }
        public DateTime? _StartGatheringTime { get; set; }
        public DateTime? _StartConnectionTime { get; set; }
        public HubConnectionState? HistoryHubState { get; set; }
        public HubConnectionState? CurrentHubState { get; set; }
        public ChannelState?[] HistoryDataChannelState { get; set; }
        public ChannelState?[] CurrentDataChannelState { get; set; }
        public IceGatheringState? HistoryState { get; set; }
        public IceGatheringState? CurrentState { get; set; }
        public IceConnectionState? HistoryIceConnectionState { get; set; }
        public IceConnectionState? CurrentIceConnectionState { get; set; }


        public string Translate()
        {
            string result = "";
            bool addBar = false;
            if(!string.IsNullOrEmpty(ErrorMessage))
            {
                result += "|" + ErrorMessage;
            }
            if (CurrentDataChannelState?.Any(y => y.HasValue) == true)
            {
                if (CurrentDataChannelState[0]!=null && CurrentDataChannelState[0].HasValue)
                {
                    if(CurrentDataChannelState[0].Value == ChannelState.Closed || CurrentDataChannelState[0].Value == ChannelState.Closed)
                    {
                        addBar = true;
                        result += "|DataChannel is closed " + (_DataChannelCloseTime!=null && _DataChannelCloseTime[0].HasValue ?  "at " + _DataChannelCloseTime[0].Value.ToString("dd.MM.yyyy hh:mm:ss"): "") + "|";
                        if (HistoryDataChannelState[0].HasValue)
                        {
                            result += "DataChannel old value is " + HistoryDataChannelState[0].Value.ToString() + "|";
                        }
                    }
                }
                if (CurrentDataChannelState[1] != null && CurrentDataChannelState[1].HasValue)
                {
                    if (CurrentDataChannelState[1].Value == ChannelState.Closed || CurrentDataChannelState[1].Value == ChannelState.Closed)
                    {
                        addBar = true;
                        result += "|FileChannel is closed " + (_DataChannelCloseTime != null && _DataChannelCloseTime[1].HasValue ? "at " + _DataChannelCloseTime[1].Value.ToString("dd.MM.yyyy hh:mm:ss") : "") + "|";
                        if (HistoryDataChannelState[1].HasValue)
                        {
                            result += "FileChannel old value is " + HistoryDataChannelState[1].Value.ToString() + "|";
                        }
                    }
                }
            }
            if(_StartConnectionTime.HasValue)
            {
                result += (addBar == false ? "|" : "") + "p2p connection is started at " + _StartConnectionTime.Value.ToString("dd.MM.yyyy hh:mm:ss") + "|";
                addBar = true;
            }
            if(CurrentIceConnectionState.HasValue)
            {
                if(CurrentIceConnectionState.Value!=IceConnectionState.Completed)
                {
                    if (CurrentIceConnectionState.Value != IceConnectionState.Connected)
                    {
                        result += (addBar == false ? "|" : "") + "peer to peer connection is " + CurrentIceConnectionState.Value.ToString() + "|";
                        if(HistoryIceConnectionState.HasValue)
                        {
                            if(HistoryIceConnectionState != CurrentIceConnectionState)
                            {
                                result += (addBar == false ? "|" : "") + "last peer to peer connectionstate was " + HistoryIceConnectionState.Value.ToString() + "|";
                            }
                        }
                        addBar = true;
                    }
                }
            }
            if (_StartGatheringTime.HasValue)
            {
                result += (addBar == false ? "|" : "") + "ICE Handshake started at " + _StartGatheringTime.Value.ToString("dd.MM.yyyy hh:mm:ss") + "|";
                addBar = true;
            }
            if (_StartHubTime.HasValue)
            {
                result += (addBar == false ? "|" : "") + "SignalR start at " + _StartHubTime.Value.ToString("dd.MM.yyyy hh:mm:ss") + "|";
                addBar = true;
            }
            if (_EndHubTime.HasValue)
            {
                result += (addBar == false ? "|" : "") + "SignalR stoped at " + _EndHubTime.Value.ToString("dd.MM.yyyy hh:mm:ss") + "|";
                addBar = true;
            }
            if (CurrentState.HasValue)
            {
                result += (addBar == false ? "|" : "") + "stun server getting messages state " + CurrentState.Value.ToString() + "|";
            }

            return result;
        }
    }


}
