using Xunit;

public class TaskStateTests
{
    [Fact]
    public void RequestStateIsKeptPerTaskAndDrivesTaskRunCheck()
    {
        var register = new TaskStateClass();
        string error = "";

        register.SetTaskRequestState("state-a", "start");
        register.SetTaskRequestState("state-b", "stop");
        Assert.Equal("start", new TaskStateClass().GetTaskRequestState("state-a", ref error));
        Assert.True(register.TaskRunCheck(" state-a ", ref error));
        Assert.False(register.TaskRunCheck("state-b", ref error));

        register.SetTaskRequestState("state-a", "stop");
        Assert.False(register.TaskRunCheck("state-a", ref error));
    }

    [Fact]
    public void AnUnknownTaskReadsAsStoppedWithAnError()
    {
        var register = new TaskStateClass();
        string error = "";
        Assert.Equal("stop", register.GetTaskRequestState("state-unknown", ref error));
        Assert.Contains("state-unknown", error);
        error = "";
        Assert.False(register.TaskRunCheck("state-unknown", ref error));
        Assert.Equal("-2", register.GetTaskRunState("state-unknown", ref error));
    }

    [Fact]
    public void CheckpointNamesAreHeldOnceTrimmed()
    {
        var register = new TaskStateClass();
        Assert.True(register.SetMssqlDbForChcekPoint(" cpdb "));
        Assert.False(register.SetMssqlDbForChcekPoint("cpdb"));
        Assert.True(register.GetMssqlDbForChcekPoint("cpdb"));
        Assert.True(register.RemoveMssqlDbForChcekPoint("cpdb"));
        Assert.False(register.GetMssqlDbForChcekPoint("cpdb"));
        Assert.False(register.SetMssqlDbForChcekPoint("  "));
    }
}
