namespace welreTix.netcore.Data
{
    class AnyDeskDeviceData
    {
        public string ConnectionId { get; set; }
        public string Password { get; set; }
    }
}
