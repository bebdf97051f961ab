using ProcessConfig;
using Xunit;

public class ProcessConfigTests
{
    static InitConfig RoundTrip(object args)
    {
        string text = new InitConfig(args).ToString();
        Assert.StartsWith("<config>", text);
        return new ConfigHelper(text).getConfig();
    }

    [Fact]
    public void EachMessageFamilyOf003ComesBackWithItsFields()
    {
        const string path = @"D:\a&b\x'y<z>""q"".ql";

        var start = RoundTrip(new SQLBackSynchroStartArgs { Title = TitleType.SQLBackSynchroStart, QlFolder = path, TargetPath = path, SourcePath = "s", Currentid = "7", Database = "db", User = "sa", Pwd = "p&'w" });
        Assert.Equal(TitleType.SQLBackSynchroStart, start.Title);
        Assert.Equal(path, start.TargetPath);
        Assert.Equal("p&'w", start.Pwd);

        var send = RoundTrip(new SendFileArgs { Title = TitleType.SendFile, Attribute = "AllBack", TargetPath = path });
        Assert.Equal(TitleType.SendFile, send.Title);
        Assert.Equal("AllBack", send.Attribute);
        Assert.Equal(path, send.TargetPath);

        var rename = RoundTrip(new RenameArgs { Title = TitleType.Rename, OldPath = path, NewName = "n&m", RenameMode = RenameModeType.File });
        Assert.Equal(path, rename.OldPath);
        Assert.Equal("n&m", rename.NewName);

        var delete = RoundTrip(new DeleteArgs { Title = TitleType.Delete, DeleteMod = DeleteModeType.Folder, TargetPath = path });
        Assert.Equal(TitleType.Delete, delete.Title);
        Assert.Equal(path, delete.TargetPath);

        var length = RoundTrip(new FileLengthArgs { Title = TitleType.FileLength, FilePath = path, Length = "4096" });
        Assert.Equal(path, length.FilePath);
        Assert.Equal("4096", length.Length);

        var stop = RoundTrip(new StopTaskArgs { Title = TitleType.StopTask, TaskName = TitleType.OracleBackSynchroStart, StopTaskMode = StopTaskModeType.Exception });
        Assert.Equal(TitleType.OracleBackSynchroStart, stop.TaskName);
        Assert.Equal(StopTaskModeType.Exception, stop.StopTaskMode);

        var ok = RoundTrip(new SuccessArgs { Title = TitleType.Sccess, Belong = TitleType.StopTask, Text = "done & <ok>" });
        Assert.Equal(TitleType.Sccess, ok.Title);
        Assert.Equal(TitleType.StopTask, ok.Belong);
        Assert.Equal("done & <ok>", ok.Text);

        var error = RoundTrip(new ErrorArgs { Title = TitleType.Error, Text = "服务停止失败 'x' & y" });
        Assert.Equal(TitleType.Error, error.Title);
        Assert.Equal("服务停止失败 'x' & y", error.Text);
    }

    [Fact]
    public void AnUnknownTitleParsesToNone()
    {
        var config = new ConfigHelper("<config><root Title=\"NoSuchTitle\" /></config>").getConfig();
        Assert.Equal(TitleType.none, config.Title);
    }
}
