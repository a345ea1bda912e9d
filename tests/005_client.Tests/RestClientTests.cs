using NLog;
using welreTix.client.Controller;
using welreTix.client.ServiceModels;
using DeviceTaskEventSubType = welreTix.netcore.Enum.DeviceTaskEventSubType;
using welreTix.client.WebAPI;
using welreTix.Tests;

namespace welreTix.client.Tests;

[Collection("backend")]
public class RestClientTests
{
    private readonly BackendFixture _backend;

    public RestClientTests(BackendFixture backend)
    {
        _backend = backend;
    }

    [Fact]
    public async Task DeviceEventsOfTheBackendReachTheClientAfterSignIn()
    {
        GlobalData.logger = LogManager.CreateNullLogger();
        GlobalData.CurrentEnviroment = EnviromentSate.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        _backend.Hand("api/TaskEvent/getLastDeviceEventList", new[]
        {
            new { TaskEventSubType = (int)DeviceTaskEventSubType.MessageSend, UserName = "support", SubExtentionText = "Please restart" }
        });
        long mark = _backend.Mark();

        List<TaskEventDto> events = null;
        EventHandler handler = (sender, e) => events = sender as List<TaskEventDto>;
        TaskEventController.TaskEvent += handler;
        try
        {
            Assert.True(await welreTixRestClient.InitRestClient());
            await TaskEventController.CheckForEvents();
        }
        finally
        {
            TaskEventController.TaskEvent -= handler;
        }

        var message = Assert.Single(events);
        Assert.Equal(DeviceTaskEventSubType.MessageSend, (DeviceTaskEventSubType)message.TaskEventSubType);
        Assert.Equal("support", message.UserName);
        Assert.Contains(GlobalData.DeviceId.ToString(), Assert.Single(_backend.Received("api/auth/deviceforceAsync", mark)).Body);
        Assert.Contains(GlobalData.DeviceId.ToString(), Assert.Single(_backend.Received("api/TaskEvent/getLastDeviceEventList", mark)).Body);
    }
}
