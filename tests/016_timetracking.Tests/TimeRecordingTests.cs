using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.WebAPI;
using welreTix.timetracking.Lib.Controller;
using welreTix.timetracking.Lib.Data;
using welreTix.Tests;

/// <summary>
/// Time recording on a gateway: the backend stand-in serves the gateway's readers and their
/// location mappings, the reader's side of the Nordic ID reader stand-in (listening on this
/// machine's port 4333) says which tags are in range.
/// </summary>
[Collection("backend")]
public class TimeRecordingTests
{
    private readonly BackendFixture _backend;

    public TimeRecordingTests(BackendFixture backend)
    {
        _backend = backend;
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        HardwareRestClient.CurrentToken = null;
    }

    [Fact]
    public async Task TagsInRange_AreBookedAndUploaded_FarOnesIgnored_UnknownOnesBlocked()
    {
        var readerId = Guid.NewGuid();
        var locationId = Guid.NewGuid();
        var reader = new TcpListener(IPAddress.Loopback, 4333);
        reader.Start();
        try
        {
            _backend.Hand("api/gateway/GetSlavesWithIdioms", new[]
            {
                new { Id = Guid.NewGuid(), BasicDevice = new { DeviceId = readerId, DeviceLink = "127.0.0.1", BasicDeviceType = BasicDeviceType.NordicIDReader } },
            });
            _backend.Hand("api/Attendance/getReaderReferenceMappings", new[]
            {
                new { ReferenceID = readerId, LocationID = locationId, ReferenceClass = AttendanceLocationReferenceMappingType.Reader },
            });
            // The first tag is known (an entry), the second unknown (no booking).
            _backend.Hand("api/Attendance/getAttendance", new { TrackingId = "E2000001", Entry = true, TimeStamp = DateTimeOffset.Now, LocationId = locationId }, once: true);
            _backend.HandJson("api/Attendance/getAttendance", "null", once: true);
            var mark = _backend.Mark();

            var controller = new TimeRecordingController(NullLogger<object>.Instance);
            Assert.True(await controller.InitTimeRecording());
            using var readerSide = reader.AcceptTcpClient();
            readerSide.GetStream().Write(Encoding.ASCII.GetBytes("E2000001:90 E2000002:85 E2000003:40\n"));
            controller.HandleTimeTracking();
            // A re-read more than 10 seconds later books the exit; every 10th round hands the
            // bookings to the upload.
            Thread.Sleep(10500);
            for (int round = 2; round <= 10; round++)
            {
                controller.HandleTimeTracking();
            }
            controller.HandleCaching();

            var asked = _backend.Received("api/Attendance/getAttendance", mark);
            Assert.Equal(2, asked.Count);
            Assert.Contains("E2000001", asked[0].Body);
            Assert.Contains("E2000002", asked[1].Body);
            Assert.All(asked, a => Assert.Contains(locationId.ToString(), a.Query));
            var uploaded = Assert.Single(_backend.Received("api/Attendance/writeAttendanceListInDatabaseByGateway", mark)).Body;
            Assert.Contains("E2000001", uploaded);
            Assert.Contains(readerId.ToString(), uploaded);
            Assert.Contains(locationId.ToString(), uploaded);
            Assert.DoesNotContain("E2000002", uploaded);
        }
        finally
        {
            reader.Stop();
        }
    }

    [Fact]
    public async Task InitTimeRecording_ReportsFailure_WhenAGatewayReportHasNoBasicDevice()
    {
        _backend.Hand("api/gateway/GetSlavesWithIdioms", new[] { new { Id = Guid.NewGuid(), BasicDevice = (object)null } }, once: true);

        var controller = new TimeRecordingController(NullLogger<object>.Instance);

        Assert.False(await controller.InitTimeRecording());
    }
}
