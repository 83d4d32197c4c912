using System.Collections.Generic;
using RENMETIX;
using Xunit;

public class CommandQueueTests
{
    [Fact]
    public void CommandsRunInEnqueueOrderOnceFlushed()
    {
        var ran = new List<string>();
        var queue = new CommandQueue();
        queue.RegisterCommandHandler<int>(a => ran.Add("A" + a));
        queue.RegisterCommandHandler<string>(b => ran.Add("B" + b));
        queue.Enqueue(1);
        queue.Enqueue(2);
        queue.Enqueue("x");
        // No handler is registered for double, so 3.0 produces nothing and the int 3 after it
        // still runs.
        queue.Enqueue(3.0);
        queue.Enqueue(3);
        queue.FlushWriteQueue();
        // Enqueued after the write flush, 4 only runs after the next FlushWriteQueue and
        // FlushPendingQueue.
        queue.Enqueue(4);
        queue.FlushPendingQueue();
        queue.Execute();
        Assert.Equal(new[] { "A1", "A2", "Bx", "A3" }, ran);

        queue.FlushWriteQueue();
        queue.FlushPendingQueue();
        queue.Execute();
        Assert.Equal(new[] { "A1", "A2", "Bx", "A3", "A4" }, ran);
    }
}
