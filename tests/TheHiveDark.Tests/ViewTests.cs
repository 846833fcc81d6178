/*
 * Checks that AddMessage keeps only one copy of a repeated text, and that when the list reaches
 * MaxCurrentMessages it keeps the newest messages, with the last one added at the end.
 */
using Xunit;

public class ViewTests
{
    [Fact]
    public void MessagesAreNotRepeatedAndAreLimited()
    {
        var messages = new List<Message>();
        Hive.View.AddMessage(messages, "Saved");
        Hive.View.AddMessage(messages, "Saved");
        Assert.Single(messages);

        for (int i = 0; i < Message.MaxCurrentMessages + 2; i++)
        {
            Hive.View.AddMessage(messages, $"Message {i}");
        }
        Assert.Equal(Message.MaxCurrentMessages, messages.Count);
        Assert.Equal($"Message {Message.MaxCurrentMessages + 1}", messages[^1].Text);
    }
}
