/*
 * Keeps one process-wide registry of analyzer tasks keyed by task id, loads tasks from
 * configuration records by reflection, checks their dependency graph, and runs them under a shared
 * concurrency limit. Configuration-driven registration goes RegisterTasksByATLConfigs, then
 * RegisterTaskByATLConfig (path and signature checks), then CreateInstance, then RegisterTask,
 * which stores the task in _tasks under _lock. ScheduleTasks disposes the previous executions,
 * rebuilds the semaphore from the policy's degree of parallelism, wraps every registered task in
 * an AnalyzerTaskExecution with its own start delay, and starts them. WaitAllTasks and
 * CancelTaskExecution act on that execution set afterwards, so tasks must be registered before
 * ScheduleTasks to be run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Intel.SUR.Config;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// Singleton: the constructor is private and the only instance is the static _instance, so
    /// every caller shares the same _tasks, _taskExecutions and semaphore.
    /// </summary>
    public class AnalyzerTaskScheduler
    {
        #region variables

        private readonly static AnalyzerTaskScheduler _instance = new AnalyzerTaskScheduler();
        /// <summary>
        /// Static, so it is shared by all users of the type; it is filled either once by
        /// AnalyzerTaskSetLogger or lazily by the Logger getter.
        /// </summary>
        private static SvcLogger _logger;
        /// <summary>
        /// Monitor object that guards _tasks and _taskExecutions; ScheduleTasks also replaces
        /// _atlWorkerThreadPool and r while holding it.
        /// </summary>
        private readonly object _lock;
        /// <summary>
        /// Created in the constructor and afterwards only cleared, never replaced, so the null
        /// checks on it in other members never trigger in this class.
        /// </summary>
        private Dictionary<string, AnalyzerTaskBase> _tasks;
        /// <summary>
        /// Stays null until the first ScheduleTasks, which is why GetTaskExecution throws
        /// InvalidOperationException and CancelTaskExecution does nothing before then.
        /// </summary>
        private Dictionary<string, AnalyzerTaskExecution> _taskExecutions;
        /// <summary>
        /// Counts how many executions may run at once; stays null when the policy asks for
        /// no_throttle, which yields a count of -1.
        /// </summary>
        private Semaphore _atlWorkerThreadPool;
        /// <summary>
        /// Source of delay jitter for GetNextDelayBetweenATLExecution; created on demand there and
        /// replaced with a fresh instance at each ScheduleTasks.
        /// </summary>
        private Random r; 
        /// <summary>
        /// Serves both as the fallback value when the policy has no setting and as a case label in
        /// GetMaxATLWorkerThreadCount, so the fallback lands on the halving branch.
        /// </summary>
        const string DefaultATLDegreeOfParallelismString = "half";

        #endregion


        #region constructor

        public static AnalyzerTaskScheduler Instance { get { return _instance; } }

        private AnalyzerTaskScheduler()
        {
            _tasks = new Dictionary<string, AnalyzerTaskBase>();
            _lock = new object();
        }

        /// <summary>
        /// Only takes effect while no logger exists; once one is set, either here or lazily by the
        /// Logger getter, later calls are ignored.
        /// </summary>
        public static void AnalyzerTaskSetLogger(SvcLogger logger)
        {
            if (_logger == null)
            {
                _logger = logger;
            }
        }

        /// <summary>
        /// The getter creates a default file logger on first use; the setter, unlike
        /// AnalyzerTaskSetLogger, replaces an existing logger but ignores null.
        /// </summary>
        public SvcLogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = new SvcLogger(Folders.DefaultDataPathStr, "AnalyzerTaskScheduler", "SURV8_log_SurSvc.txt");
                }
                return _logger;
            }
            set
            {
                if (value != null)
                {
                    _logger = value;
                }
            }
        }
        #endregion

        #region public operations

        public int GetNumOfTasks()
        {
            return _tasks.Count();
        }

        /// <summary>
        /// A blank id throws ArgumentException, while an unknown id logs a warning and returns
        /// null; GetTasks and ThrowIfThereIsCycle depend on that null instead of an exception.
        /// </summary>
        public AnalyzerTaskBase GetTask(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("invalid task id");
            }

            lock (_lock)
            {
                if (_tasks == null)
                {
                    throw new InvalidOperationException("tasks is null");
                }

                if (_tasks.ContainsKey(id))
                {
                    return _tasks[id];
                }
                else
                {
                    Logger.Log(SvcLogger.LogLevel.Warning, "Task not found. ID: " + id);
                    return null;
                }
            }
        }

        /// <summary>
        /// Unknown ids are dropped, so the result can be shorter than ids; order follows ids, and a
        /// repeated id yields the same task twice.
        /// </summary>
        public IEnumerable<AnalyzerTaskBase> GetTasks(IEnumerable<string> ids)
        {
            List<AnalyzerTaskBase> tasks = new List<AnalyzerTaskBase>();

            if (ids.IsAny())
            {
                foreach (var id in ids)
                {
                    AnalyzerTaskBase task = GetTask(id);
                    if (task != null)
                    {
                        tasks.Add(task);
                    }
                }
            }

            return tasks;
        }

        /// <summary>
        /// Unlike GetTask, an unknown id is not turned into null: the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public AnalyzerTaskExecution GetTaskExecution(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("invalid task id");
            }

            lock (_lock)
            {
                if (_taskExecutions == null)
                {
                    throw new InvalidOperationException("taskExecutions is null");
                }
                var taskExecution = _taskExecutions[id];
                return taskExecution;
            }
        }

        /// <summary>
        /// Any failed step throws, and RegisterTasksByATLConfigs catches it per config. The steps
        /// run in order: the class name must be set, the raw path must start with the bin-folder
        /// token, the expanded file must exist, its signature must pass unless bypassed, then the
        /// instance is built and registered.
        /// </summary>
        private void RegisterTaskByATLConfig(ATLConfig atlConfig)
        {
            if (atlConfig == null) throw new ArgumentNullException("atlConfig", "invalid atlConfig");
            if (string.IsNullOrWhiteSpace(atlConfig.ClassName)) throw new ArgumentException("invalid class name");

            Logger.Log(SvcLogger.LogLevel.Verbose, "Registering ATL via config: " + atlConfig.ClassName);

            // The prefix test runs on the lowercased raw path before expansion, so
            // "${SUR_BIN}\x.dll" passes, while any path containing "..", such as
            // "${sur_bin}\..\x.dll", is rejected.
            if (string.IsNullOrWhiteSpace(atlConfig.Path) || !atlConfig.Path.ToLower().StartsWith("${sur_bin}" + "\\") || atlConfig.Path.Contains(".."))
            {
                throw new System.ApplicationException("Invalid path configuration for " + atlConfig.ClassName);
            }

            string fullPath = CommonHelper.ProcessPath(atlConfig.Path);
            if (string.IsNullOrWhiteSpace(fullPath) || !System.IO.File.Exists(fullPath))
            {
                throw new System.IO.FileNotFoundException("invalid path", fullPath);
            }


            if (!atlConfig.BypassDigitalSignatureCheck)
            {
                // GetSignerInfo reports the outcome as a bool; false stops registration here
                // before the assembly is loaded.
                bool passDigitalSignatureCheck = DigitalSignature.GetSignerInfo(fullPath, Logger);
                if (!passDigitalSignatureCheck)
                {
                    throw new ApplicationException("Invalid digital signature for the file: " + fullPath);
                }
            }
            else
            {
                Logger.Log(SvcLogger.LogLevel.Verbose, "Digital signature check bypassed for " + fullPath);
            }

            // A null result, when the loaded type is not an AnalyzerTaskBase, skips registration
            // silently. RegisterTask logs its own failures and does not rethrow them.
            var task = CreateInstance(fullPath, atlConfig.ClassName, atlConfig.Dependency, atlConfig.ParamString);
            if (task != null)
            {
                RegisterTask(task);
            }
        }

        /// <summary>
        /// Loads the assembly from the path, finds the type by its full name and calls a
        /// constructor taking a List of dependency ids and the parameter string. A null dependency
        /// array is passed as a null list. If the type is not found, typ is null and
        /// Activator.CreateInstance throws ArgumentNullException. If no matching constructor
        /// exists, it throws MissingMethodException.
        /// </summary>
        private static AnalyzerTaskBase CreateInstance(string assemblyPath, string className, string[] dependency, string paramString)
        {
            var asm = System.Reflection.Assembly.LoadFrom(assemblyPath);
            var typ = asm.GetType(className);
            object[] param = new object[]
            {
                dependency == null ? null : dependency.ToList(),
                paramString
            };
            return Activator.CreateInstance(typ, param) as AnalyzerTaskBase;
        }

        /// <summary>
        /// Each configuration is tried on its own, so one failing entry is logged with its class
        /// name and the rest still register. A null or empty array only logs a warning.
        /// </summary>
        public void RegisterTasksByATLConfigs(ATLConfig[] atlConfigurations)
        {
            if (atlConfigurations == null || atlConfigurations.Count() == 0)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "RegisterTasksByATLConfigs: No ATL configuration information found.");
                return;
            }

            try
            {
                foreach (var atlConfig in atlConfigurations)
                {
                    try
                    {
                        RegisterTaskByATLConfig(atlConfig);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(SvcLogger.LogLevel.Error, String.Format("failed to register analyzer task via ATL config. Class Name: {0}, Details: {1}",
                            atlConfig.ClassName, ex.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.Error, "RegisterTasksByATLConfigs failed. Details: " + ex.ToString());
            }
        }

        /// <summary>
        /// The result is 1 or more, or -1 for no_throttle, which ResetATLWorkerThreadPool turns
        /// into no semaphore. With 8 logical processors, quarter gives 2, half gives 4 and all
        /// gives 8. With 2 processors, quarter gives Math.Max(0, 1) = 1. The chosen count is also
        /// recorded through MetricsCollector.
        /// </summary>
        public int GetMaxATLWorkerThreadCount()
        {
            // setting (value=single|quarter|half|all|no_throttle). 
            // if single, max thread count will be 1
            // if quarter, max thread count will be processor count/4
            // if half, max thread count will be processor count/2
            // if all, max thread count will be processor count
            // if no_throttle, it will start all tasks at once. 
            // Default will be "half" of logical processors.
            string atlDegreeOfParallelism = GetATLDegreeOfParallelsmFromPolicy();

            Logger.Log(SvcLogger.LogLevel.Verbose, "ATLDegreeOfParallelism value: " + atlDegreeOfParallelism);


            int processorCount = Environment.ProcessorCount;
            Logger.Log(SvcLogger.LogLevel.Verbose, "# of logical processors: " + processorCount);

            int ret = 0;

            switch (atlDegreeOfParallelism)
            {
                case "single":
                    ret = 1;
                    break;
                case "quarter":
                    ret = Math.Max(processorCount  / 4, 1);
                    break;
                case "all":
                    ret = Math.Max(processorCount, 1);
                    break;
                case "no_throttle":
                    ret = -1;
                    break;
                // default is stacked on the "half" case, so any unrecognised policy string, such
                // as "double", also gets half the processors.
                default:
                case DefaultATLDegreeOfParallelismString:
                    ret = Math.Max(processorCount / 2, 1);
                    break;
            }

            Logger.Log(SvcLogger.LogLevel.Verbose, "MaxATLWorkerThreadCount: " + ret);

            MetricsCollector.Instance.LogConfiguration("ATLDegreeOfParallelism",  ret.ToString(), "sursvc", "", Logger);

            return ret;
        }

        /// <summary>
        /// Trims and lowercases the setting so " Quarter " matches "quarter". A missing policy,
        /// missing setting or blank setting returns "half".
        /// </summary>
        private string GetATLDegreeOfParallelsmFromPolicy()
        {
            if (PolicyManager.Instance != null && PolicyManager.Instance.Policy != null && !string.IsNullOrWhiteSpace(PolicyManager.Instance.Policy.ATLDegreeOfParallelism))
            {
                return PolicyManager.Instance.Policy.ATLDegreeOfParallelism.Trim().ToLower();
            }
            else
            {
                Logger.Log(SvcLogger.LogLevel.Verbose, "ATL degree of parallelism not defined. Returning the default " + DefaultATLDegreeOfParallelismString);
                return DefaultATLDegreeOfParallelismString;
            }
        }

        /// <summary>
        /// Returns task.Id on success and null on any failure, logging a warning instead of
        /// throwing. Registering the same instance again logs a warning, then reassigns the same
        /// entry and still returns the id. A different instance with an existing id is rejected,
        /// and so is a task that lists its own id as a dependency. Dependencies on ids not yet
        /// registered are accepted here and checked later by VerifyUnresolvedDependencies.
        /// </summary>
        public string RegisterTask(AnalyzerTaskBase task)
        {
            string ret = null;

            try
            {
                // Reaching the second try block guarantees task is non-null, so the catch at the
                // end can safely read task.Id.
                if (task == null || string.IsNullOrWhiteSpace(task.Id))
                {
                    throw new ArgumentException("invalid task");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "Exception in RegisterTask with " + ex.Message);
                return ret;    
            }

            try
            {
                //do this to see if the task is valid (file exists and signed, etc), if not, this will throw an exception
                task.GetATLAssemblyVersion();

                lock (_lock)
                {
                    if (_tasks.ContainsKey(task.Id))
                    {
                        // Compares with ==, so for reference types without an overloaded operator
                        // only the very same instance counts as a repeat.
                        if (_tasks[task.Id] == task)
                        {
                            Logger.Log(SvcLogger.LogLevel.Warning,
                                "Task is already registered.  Ignoring the second registration.  TaskId: " +
                                task.Id);
                        }
                        else
                        {
                            throw new ArgumentException("Cannot register a task with the same id. TaskId: " + task.Id);
                        }
                    }

                    if (task.Dependencies.Contains(task.Id))
                    {
                        throw new ArgumentException("a task cannot depend on itself. TaskId: " + task.Id);
                    }

                    _tasks[task.Id] = task;

                    Logger.Log(SvcLogger.LogLevel.Info, "RegisterTask completed. TaskId: " + task.Id);
                    return task.Id;
                }
            }
            catch(Exception ex)
            {
                ret = null;
                Logger.Log(SvcLogger.LogLevel.Warning, "Exception in RegisterTask with task " + task.Id + " " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Returns the policy's ATL configuration only when it holds at least one entry; otherwise
        /// it returns null, and callers must handle null.
        /// </summary>
        public ATLConfigs GetATLConfiguration(PolicyContent policy, string configPathStr)
        {

            try
            {
                //first check to see if there's any ATL configuration in Policy.
                if (policy != null && policy.ATLConfiguration != null && policy.ATLConfiguration.ATLs != null && policy.ATLConfiguration.ATLs.Count() != 0)
                {
                    Logger.Log(SvcLogger.LogLevel.Verbose, "Getting ATLConfigs from policy");
                    return policy.ATLConfiguration;
                }

                Logger.Log(SvcLogger.LogLevel.Verbose, "No ATLConfigs found from policy");
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "Failed to GetATLConfiguration. Returning null. Details: " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// A blank id is ignored, and removing an unknown id is a no-op. Executions already created
        /// for the task are left in _taskExecutions.
        /// </summary>
        public void UnregisterTaskById(string id)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(id))
                {
                    return;
                }

                lock (_lock)
                {
                    if (_tasks != null)
                        _tasks.Remove(id);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "Exception in UnregisterTaskById with task " + id + " " + ex.Message);        
            }
        }

        /// <summary>
        /// With unregisterDependencies set, only direct dependencies are removed, because the
        /// recursive call uses the default false. They are removed even if other tasks still depend
        /// on them.
        /// </summary>
        public void UnregisterTask(AnalyzerTaskBase task, bool unregisterDependencies = false)
        {
            if (task == null)
            {
                return;
            }

            if (unregisterDependencies)
            {
                var dependencies = GetTasks(task.Dependencies);

                foreach (var t in dependencies)
                {
                    UnregisterTask(t);
                }
            }

            UnregisterTaskById(task.Id);
        }

        /// <summary>
        /// Removes registrations only; executions from the last schedule stay until
        /// ClearAllTaskExecutions or the next ScheduleTasks.
        /// </summary>
        public void UnregisterAllTasks()
        {
            lock (_lock)
            {
                if (_tasks != null)
                    _tasks.Clear();
            }
        }

        /// <summary>
        /// Each execution is disposed before the dictionary is emptied. The dictionary object
        /// itself is kept and reused by ScheduleTasks.
        /// </summary>
        public void ClearAllTaskExecutions()
        {
            lock (_lock)
            {
                if (_taskExecutions != null)
                {
                    foreach (var taskExecution in _taskExecutions.Values)
                    {
                        taskExecution.Dispose();
                    }
                    _taskExecutions.Clear();
                }
            }
        }

        /// <summary>
        /// Returns tasks with no dependencies. VerifyUnresolvedDependencies runs first and throws
        /// if any dependency id is unregistered.
        /// </summary>
        private List<AnalyzerTaskBase> GetRootTasks()
        {
            if (_tasks == null)
            {
                return null;
            }

            VerifyUnresolvedDependencies();

            return _tasks.Values.Where(t => (t.Dependencies == null || t.Dependencies.Count() == 0)).ToList();
        }

        /// <summary>
        /// Example with offset 1000 and jitter 200: r.Next(400) gives 0 to 399, so the delay is 800
        /// to 1199 ms. With offset 0 it is 0 to 199. A negative offset or jitter, or no policy,
        /// gives 0, and jitter 0 gives exactly the offset. With offset 50 and jitter 200, the range
        /// -150 to 249 is clamped at 0.
        /// </summary>
        public int GetNextDelayBetweenATLExecution()
        {
            if (PolicyManager.Instance.Policy == null)
            {
                return 0;
            }

            int offset = PolicyManager.Instance.Policy.ATLExecutionDelayOffsetInMs;
            int jitter = PolicyManager.Instance.Policy.ATLExecutionDelayJitterInMs;

            if (offset < 0 || jitter < 0)
            {
                return 0;
            }

            if (jitter == 0)
                return offset;

            if (r == null)
            {
                r = new Random();
            }

            // offset + jitter*2*(r.NextDouble()) - jitter

            if (offset == 0)
            {
                return r.Next(jitter);
            }
            else
                return Math.Max(offset + r.Next(jitter * 2) - jitter, 0);
        }


        /// <summary>
        /// Previous executions are cleared first; ClearAllTaskExecutions takes _lock itself, before
        /// this method takes it. Under the lock, the semaphore and Random are rebuilt, executions
        /// are created for every registered task, and only then are all of them started. A task
        /// whose execution fails to build or start is logged and skipped, and the rest continue.
        /// </summary>
        public void ScheduleTasks(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                ClearAllTaskExecutions();

                lock (_lock)
                {
                    ResetATLWorkerThreadPool();

                    r = new Random();

                    if (_taskExecutions == null)
                        _taskExecutions = new Dictionary<string, AnalyzerTaskExecution>();


                    //Create AnalyzerTaskExecution for all tasks
                    foreach (var task in _tasks.Values)
                    {
                        try
                        {
                            // Every execution receives the same shared semaphore, which is null
                            // when unthrottled, and its own delay drawn from
                            // GetNextDelayBetweenATLExecution.
                            _taskExecutions.Add(task.Id, new AnalyzerTaskExecution(task, options, _atlWorkerThreadPool, GetNextDelayBetweenATLExecution()));
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(SvcLogger.LogLevel.Warning, "Cannot add the task " + task.Id + " execution due to exception on " + ex.Message);
                        }
                    }

                    foreach (var taskExecution in _taskExecutions.Values)
                    {
                        try
                        {
                            taskExecution.StartTaskEx();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(SvcLogger.LogLevel.Warning, "Cannot start the task execution " + taskExecution.Id + " due to exception on " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.Error, "Exception in on ScheduleTasks on " + ex.Message);
            }
        }

        /// <summary>
        /// Disposes the old semaphore before building a new one from the current policy. A count of
        /// -1 (no_throttle) leaves the field null.
        /// </summary>
        private void ResetATLWorkerThreadPool()
        {
            if (_atlWorkerThreadPool != null)
            {
                _atlWorkerThreadPool.Dispose();
            }

            _atlWorkerThreadPool = null;
            int atlWorkerThreadPoolCount = GetMaxATLWorkerThreadCount();
            if (atlWorkerThreadPoolCount > 0)
            {
                _atlWorkerThreadPool = new Semaphore(atlWorkerThreadPoolCount, atlWorkerThreadPoolCount);
            }
        }

        /// <summary>
        /// Waits on each execution's TaskExecution for up to the timeout, where -1 means no limit
        /// for Task.WaitAll. Its timed-out result is discarded, so the method simply returns. A
        /// faulted task surfaces as an AggregateException, which is logged. It reads
        /// _taskExecutions without taking _lock.
        /// </summary>
        public void WaitAllTasks(int millisecondstimeout)
        {
            try
            {
                var execs = _taskExecutions.Values.Select(t => t.TaskExecution);

                Task.WaitAll(execs.ToArray(), millisecondstimeout);
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.Error, "Cannot wait for all the tasks to be completed due to exception on " + ex.Message);
            }
        }

        /// <summary>
        /// A blank id, an unknown id, or a call before any schedule does nothing. Cancelling only
        /// asks the execution through TryCancelTaskExecution.
        /// </summary>
        public void CancelTaskExecution(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return;

            try
            {
                lock(_lock)
                {
                    if (_taskExecutions == null)
                        return;

                    if (_taskExecutions.Keys.Contains(id))
                    {
                        _taskExecutions[id].TryCancelTaskExecution();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.Error, "Exception in CancelTaskExecution with task "+ id +" on " + ex.Message);    
            }
        }

        /// <summary>
        /// Returns true when nothing is registered or both checks pass, and false with an error log
        /// if either throws. Missing ids are checked first; in the cycle walk an unknown id only
        /// becomes a null task and ends that branch.
        /// </summary>
        public bool VerifySchedule()
        {
            bool isSchedulable = true;

            if (_tasks == null)
            {
                return isSchedulable;
            }

            try
            {
                VerifyUnresolvedDependencies();

                VerifyCircularDependencies();
            }
            catch (Exception ex)
            {
                isSchedulable = false;
                Logger.Log(SvcLogger.LogLevel.Error, "Exception in VerifySchedule on " + ex.Message);
            }
            return isSchedulable;
        }

        /// <summary>
        /// Example: A depends on B and C, and only A and B are registered, so the exception lists
        /// C. Distinct makes an id that several tasks lack appear once.
        /// </summary>
        private void VerifyUnresolvedDependencies()
        {
            lock (_lock)
            {
                if (_tasks == null) return;

                var allDependentTasks = _tasks.Values.SelectMany(t => t.Dependencies, (t, d) => d).Distinct();
                var allKeys = _tasks.Keys;
                var unresolvedTasks = allDependentTasks.Except(allKeys);
                if (unresolvedTasks != null && unresolvedTasks.Count() != 0)
                {
                    throw new UnresolvedTasksException(unresolvedTasks);
                }
            }
        }

        /// <summary>
        /// The walk calls GetTask while this lock is held; Monitor locks are re-entrant on the same
        /// thread, so that does not block.
        /// </summary>
        private void VerifyCircularDependencies()
        {
            lock (_lock)
            {
                if (_tasks == null) return;

                // Every task is a start point: a cycle may have no task outside it that depends on it
                foreach (var task in _tasks.Values)
                {
                    ThrowIfThereIsCycle(task, new HashSet<string>());
                }
            }
        }

        /// <summary>
        /// Depth-first walk in which visited holds the ids on the current path only. Each branch
        /// gets its own copy, so a diamond (A needs B and C, both need D) is not reported. For A
        /// needs B and B needs A: A adds {A}, B adds {A,B}, then A is found in the set and its id
        /// is thrown. Tasks without dependencies return before being added, since they cannot close
        /// a cycle.
        /// </summary>
        private void ThrowIfThereIsCycle(AnalyzerTaskBase task, HashSet<string> visited)
        {
            if (task == null || task.Dependencies == null || task.Dependencies.Count() == 0)
                return;

            if (visited == null) throw new ArgumentNullException("visited", "visited should be provided.");

            if (visited.Contains(task.Id))
                throw new CircularDependencyException(task.Id);

            visited.Add(task.Id);

            var dependants = task.Dependencies.Select(id => GetTask(id));

            foreach (var dependant in dependants)
            {
                var newVisited = new HashSet<string>(visited);
                ThrowIfThereIsCycle(dependant, newVisited);
            }
        }

        /// <summary>
        /// Despite the name, this collects the task itself plus every task that depends on it,
        /// directly or transitively, by searching for tasks whose Dependencies contain its id. The
        /// set is both the visited guard and the result, so it must not be null. Example: B needs A
        /// and C needs B, so starting from A gives {A, B, C}. It reads _tasks without taking _lock.
        /// </summary>
        public HashSet<AnalyzerTaskBase> GetDedendants(AnalyzerTaskBase task, HashSet<AnalyzerTaskBase> decendants)
        {
            if (task == null)
            {
                return decendants;
            }
            else if (decendants.Contains(task))
            {
                return decendants;
            }

            decendants.Add(task);


            var deps_deps = _tasks.Where(t => t.Value.Dependencies.Contains(task.Id)).Select(t => t.Value).Distinct();

            foreach (var v in deps_deps)
            {
                GetDedendants(v, decendants);
            }

            return decendants;
        }
        #endregion
    }

    public class UnresolvedTasksException : ApplicationException
    {
        /// <summary>
        /// The message joins the missing ids with commas, for example "C, D".
        /// </summary>
        public UnresolvedTasksException(IEnumerable<string> unresolvedTasks)
            : base("Cannot resolve the following tasks as dependencies: " + string.Join(", ", unresolvedTasks) + ".")
        { }
    }

    public class CircularDependencyException : ApplicationException
    {
        /// <summary>
        /// The id is the task reached a second time on one dependency path.
        /// </summary>
        public CircularDependencyException(string taskId)
            : base("Cycle has been detected for a task: " + taskId + ".")
        { }
    }
}
