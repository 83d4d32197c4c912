/*
 * Buffers typed commands and runs each one through the handler registered for its type, moving
 * them through three internal queues. Enqueue writes to the write queue, FlushWriteQueue moves it
 * to the pending slot, FlushPendingQueue moves pending to the read slot, and Execute drains the
 * read queue. Each move is a swap of references and happens only when the receiving slot is empty,
 * so waiting commands are never overwritten. Inside a queue, each registration owns a growable
 * array, and a batch list records runs of consecutive same-type commands so execution keeps
 * enqueue order. The unit test pushes many commands through one full cycle and times it.
 */
using System;
using System.Collections.Generic;

namespace RENMETIX
{
    /// <summary>
    /// A command queue for storing, buffering, and executing commands enqueued.
    /// </summary>
    public sealed class CommandQueue
    {
        /// <summary>
        /// The three fields swap roles, so a given instance is the write, pending or read queue
        /// only while it sits in that field.
        /// </summary>
        private InternalCommandQueue writeQueue;
        private InternalCommandQueue pendingQueue;
        private InternalCommandQueue readQueue;
        /// <summary>
        /// Maps a command type to the buffer index shared by all three internal queues; a type with
        /// no entry makes Enqueue drop the command without error.
        /// </summary>
        private Dictionary<Type, int> commandTypeToCommandIdx = new Dictionary<Type, int>();
        private int registeredCommandCount;

        /// <summary>
        /// Instantiates a command-queue with the specified capacity for commands of any type.
        /// </summary>
        public CommandQueue(int initialCmdCapacity = 4)
        {
            // All three queues get the same per-type capacity, which doubles when a type's array
            // fills; the buffer and batch tables start at 4 slots regardless.
            writeQueue = new InternalCommandQueue(initialCmdCapacity);
            pendingQueue = new InternalCommandQueue(initialCmdCapacity);
            readQueue = new InternalCommandQueue(initialCmdCapacity);
        }

        /// <summary>
        /// Registers a command of a specific type, the commandHandler which gets called when the command gets executed.
        /// Over multiple calls, commands will store the associated order when Execute is called.
        /// </summary>
        public void RegisterCommandHandler<T>(Action<T> commandHandler)
        {
            // Indices are handed out in registration order and have to match the buffer order
            // inside every internal queue. Registering the same type twice gives it a new index
            // and also adds a second buffer, so registrations are counted, not types.
            int commandIdx = registeredCommandCount++;
            commandTypeToCommandIdx[typeof(T)] = commandIdx;
            // Keeping the same order in each queue matters because WriteCommand casts the buffer
            // at the mapped index to CommandBuffer<T>, whichever queue currently sits in the write
            // slot.
            writeQueue.RegisterCommandHandler<T>(commandHandler);
            pendingQueue.RegisterCommandHandler<T>(commandHandler);
            readQueue.RegisterCommandHandler<T>(commandHandler);
        }

        /// <summary>
        /// Enqueues the specified command, which will eventually be executed.
        /// </summary>
        public void Enqueue<T>(in T command)
        {
            // typeof(T) is the static type argument, so the lookup uses the declared type at the
            // call site.
            if (commandTypeToCommandIdx.TryGetValue(typeof(T), out int commandIdx))
            {
                writeQueue.WriteCommand(commandIdx, in command);
            }
        }

        /// <summary>
        /// Flushes all enqueued commands (via Enqueue()), to be executed when FlushPendingQueue() is called.
        /// </summary>
        public void FlushWriteQueue()
        {
            // While pending still holds commands nothing moves, and new commands keep collecting
            // in the write queue until a later call finds pending empty.
            if (!pendingQueue.IsEmpty()) return;

            // Swapping hands the empty pending queue back as the next write queue, so no commands
            // or arrays are copied.
            InternalCommandQueue swapQueue = pendingQueue;
            pendingQueue = writeQueue;
            writeQueue = swapQueue;
        }

        /// <summary>
        /// Flushes all pending commands to the read queue.
        /// </summary>
        public void FlushPendingQueue()
        {
            // Same rule one stage later: while the read queue still waits for Execute, pending
            // stays where it is.
            if(!readQueue.IsEmpty()) return;

            InternalCommandQueue swapQueue = readQueue;
            readQueue = pendingQueue;
            pendingQueue = swapQueue;
        }
        
        /// <summary>
        /// Executes all queued commands. Multiple commands of the same type can be executed in a batch
        /// at little performance cost.
        /// This will execute all commands registered.
        /// </summary>
        public void Execute()
        {
            // Running the batches also empties the read queue, which lets the next
            // FlushPendingQueue move in. On a fresh queue, Enqueue, FlushWriteQueue,
            // FlushPendingQueue, Execute runs the commands; Execute right after Enqueue runs
            // nothing.
            readQueue.ExecuteCommands();
        }

        /// <summary>
        /// Returns true if there are no enqueued commands pending execution.
        /// </summary>
        public bool IsPendingQueueEmpty()
        {
            return pendingQueue.IsEmpty();
        }

        /// <summary>
        /// Holds one CommandBuffer per registration plus a batch list; a batch is a run of
        /// consecutive commands written to the same buffer.
        /// </summary>
        private class InternalCommandQueue
        {
            public InternalCommandQueue(int initialCommandCapacity) 
            {
                this.initialCmdCapacity = initialCommandCapacity;
            }

            public void RegisterCommandHandler<T>(Action<T> commandHandler)
            {
                // Doubles the buffer table when full: with the initial 4 slots, the fifth
                // registration grows it to 8.
                if (nextCommandBufferIdx == commandBuffers.Length)
                {
                    var newCommandBuffers = new CommandBuffer[commandBuffers.Length * 2];
                    Array.Copy(commandBuffers, newCommandBuffers, commandBuffers.Length);
                    commandBuffers = newCommandBuffers;
                }
                // CommandBuffer<T> is built by reflection for the command type, and its
                // constructor receives the capacity and the handler in that order.
                Type commandBufferType = typeof(CommandBuffer<>).MakeGenericType(typeof(T));
                commandBuffers[nextCommandBufferIdx++] = (CommandBuffer)Activator.CreateInstance(commandBufferType, initialCmdCapacity, commandHandler);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void WriteCommand<T>(int commandBufferIdx, in T command)
            {
                // The index comes from the outer queue's type map, so the buffer stored here was
                // created for this same T.
                var commandBuffer = ((CommandBuffer<T>)commandBuffers[commandBufferIdx]);
                int commandIdx = commandBuffer.WriteCommand(in command);

                // A new batch starts when the queue is empty or the previous command went to
                // another buffer. Example: enqueuing A, A, B, A gives batches (A, start 0, count
                // 2), (B, start 0, count 1), (A, start 2, count 1).
                if (currentCommandBatchIdx == -1 || commandBatches[currentCommandBatchIdx].commandBuffer != commandBuffer)
                {
                    // Grows before the index advances: with length 4 and current index 3, the
                    // array becomes 8 long and the new batch lands at index 4.
                    if (commandBatches.Length - 1 == currentCommandBatchIdx)
                    {
                        var newCommandBatches = new CommandBatch[commandBatches.Length * 2];
                        Array.Copy(commandBatches, newCommandBatches, commandBatches.Length);
                        commandBatches = newCommandBatches;
                    }

                    ref var commandDesc = ref commandBatches[++currentCommandBatchIdx];
                    commandDesc.commandBuffer = commandBuffer;
                    commandDesc.startCommandIdx = commandIdx;
                    // Incrementing from zero works because batch slots are zero when the array is
                    // created or grown, and ExecuteCommands resets every slot it used.
                    commandDesc.commandCount++; //Incrementing number of these commands being executed by commandBuffer.
                }
                else
                {
                    commandBatches[currentCommandBatchIdx].commandCount++; //Incrementing number of these commands being executed by commandBuffer.
                }
            }

            public void ExecuteCommands()
            {
                // Batches run in recorded order, so commands of different types execute in the
                // order they were enqueued.
                for (int i = 0; i <= currentCommandBatchIdx; i++)
                {
                    ref var commandBatch = ref commandBatches[i];
                    commandBatch.commandBuffer.ExecuteCommands(commandBatch.startCommandIdx, commandBatch.commandCount);
                    // Resetting each batch lets WriteCommand reuse the slot and count up from
                    // zero.
                    commandBatch.startCommandIdx = 0;
                    commandBatch.commandCount = 0;
                }
                // -1 marks the queue empty, which IsEmpty and both flush methods test.
                currentCommandBatchIdx = -1;
            }

            public bool IsEmpty()
            {
                return currentCommandBatchIdx == -1;
            }

            abstract class CommandBuffer
            {
                public abstract void ExecuteCommands(int commandStartIdx, int commandCount);
            }
            class CommandBuffer<T> : CommandBuffer
            {
                public CommandBuffer(int initialCommandCapacity, Action<T> commandHandler) 
                {
                    this.commandHandler = commandHandler;
                    commands = new T[initialCommandCapacity];
                }

                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                public int WriteCommand(in T command)
                {
                    // Doubles the per-type array when full; the unit test sizes it to the command
                    // count, so this does not trigger there.
                    if (nextCommandIdx == commands.Length)
                    {
                        var newCommands = new T[commands.Length*2];
                        Array.Copy(commands, newCommands, commands.Length);
                        commands = newCommands;
                    }

                    int commandIdx = nextCommandIdx++;
                    // For struct commands the array slot holds its own copy; the in parameter only
                    // avoids a copy on the call.
                    commands[commandIdx] = command;
                    return commandIdx;
                }


                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                public override void ExecuteCommands(int commandStartIdx, int commandCount)
                {
                    for (int i = 0; i < commandCount; i++)
                    {
                        commandHandler.Invoke(commands[commandStartIdx+i]);
                    }
                    // Resetting the write position is fine even when this buffer has later batches
                    // in the same run, as in A, B, A: those batches read from their recorded start
                    // index, and the array contents stay in place.
                    nextCommandIdx = 0;
                }

                private int nextCommandIdx;
                private T[] commands;
                private Action<T> commandHandler;
            }

            /// <summary>
            /// startCommandIdx indexes into the buffer's array, and commandCount is how many
            /// consecutive slots from there belong to this run.
            /// </summary>
            struct CommandBatch
            {
                public CommandBuffer commandBuffer;
                public int startCommandIdx;
                public int commandCount;
            }


            private int initialCmdCapacity;

            private int nextCommandBufferIdx;
            private CommandBuffer[] commandBuffers = new CommandBuffer[4];
            
            /// <summary>
            /// The first write moves this from -1 to 0.
            /// </summary>
            private int currentCommandBatchIdx = -1;
            private CommandBatch[] commandBatches = new CommandBatch[4];
        }

    }

    /// <summary>
    /// Benchmarks and checks the queue with 100000 sixteen-float structs of one type, so every
    /// write extends a single batch.
    /// </summary>
    public static class CmdQueueUnitTests
    {
        [UnitTest]
        public static void TestCommandQueue()
        {

            TestStruct[] tests = new TestStruct[100000];
            for(int i = 0; i < tests.Length; i++)
            {
                tests[i] = new TestStruct()
                {
                    m00 = 0,
                    m01 = i,
                    m02 = i * 2,
                    m03 = i * 3,
                    m10 = i * 4,
                    m11 = i * 5,
                    m12 = i * 6,
                    m13 = i * 7,
                    m20 = i * 8,
                    m21 = i * 9,
                    m22 = i * 10,
                    m23 = i * 10,
                    m30 = i * 12,
                    m31 = i * 13,
                    m32 = i * 14,
                    m33 = i * 15,
                };
            }
            TestStruct[] results = new TestStruct[tests.Length];

            int testCommandCount = 0;

            // Capacity equals the number of commands, so the per-type array never grows during the
            // timed writes.
            CommandQueue commandQueue = new CommandQueue(tests.Length);
            // The handler only counts calls; the assert after Execute checks that the number of
            // calls equals the number of commands.
            commandQueue.RegisterCommandHandler<TestStruct>(x => testCommandCount += 1);
            

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            for (int i = 0; i < tests.Length; i++)
            {
                commandQueue.Enqueue(in tests[i]);
            }

            stopwatch.Stop();
            Dbg.Log($"Write: {stopwatch.ElapsedMillisecondsFloat()}ms");
            stopwatch.Restart();
            // On a fresh queue, pending and read are both empty, so both flushes swap and Execute
            // runs all commands in one pass.
            commandQueue.FlushWriteQueue();
            commandQueue.FlushPendingQueue();
            commandQueue.Execute();
            stopwatch.Stop();
            Dbg.ReleaseAssert(testCommandCount == tests.Length);
            Dbg.Log($"Execute: {stopwatch.ElapsedMillisecondsFloat()}ms");
            stopwatch.Restart();
            // A plain array copy of the same data is timed as a baseline for the write and execute
            // times.
            for (int i = 0; i < tests.Length; i++)
            {
                results[i] = tests[i];
            }
            stopwatch.Stop();
            Dbg.Log($"Copy: {stopwatch.ElapsedMillisecondsFloat()}ms");

        }

        struct TestStruct
        {
            public float m00;
            public float m01;
            public float m02;
            public float m03;
            public float m10;
            public float m11;
            public float m12;
            public float m13;
            public float m20;
            public float m21;
            public float m22;
            public float m23;
            public float m30;
            public float m31;
            public float m32;
            public float m33;
         }
    }
}
