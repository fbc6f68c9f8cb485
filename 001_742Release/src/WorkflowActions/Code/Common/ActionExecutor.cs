/*
 * Runs workflow actions chosen at run time from a JSON request. Each entry point reads a class
 * name from the request and finds that type and its companion "Input" type in the given assembly.
 * It then decodes the JSON into the input type and constructs the action with it. All JSON passes
 * through JsonEncode and JsonDecode, so DynamicValueJsonConvert applies in both directions. The
 * entry points differ in what they call on the action: Run, Run with a separately decoded "Data"
 * payload, or GetState, and whether an end event is published afterwards.
 */
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client.WorkflowServices;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace FenmeBex.Activities.Common
{
    public static class ActionExecutor
    {
        public static string JsonEncode<T>(T input)
        {
            // Serializes with DynamicValueJsonConvert so values it handles are written in the same
            // form JsonDecode reads back.
            return JsonConvert.SerializeObject(input, new JsonConverter[1] { new DynamicValueJsonConvert() });
        }
        private static T JsonDecode<T>(string input)
        {
            // Casting through dynamic converts the object returned by the non-generic overload to
            // T at run time.
            return (dynamic)JsonDecode(input, typeof(T));
        }
        private static object JsonDecode(string input, Type type)
        {
            return JsonConvert.DeserializeObject(input, type, new JsonConverter[1] { new DynamicValueJsonConvert() });
        }
        public static async Task<string> RunDirectAction(string content, Assembly assembly)
        {
            Trace.TraceInformation(content);
            // The request is parsed twice: first as WFActionInput only to read ClassName, then as
            // the concrete input type. ClassName must be a full type name the assembly can
            // resolve.
            var className = JsonDecode<WFActionInput>(content).ClassName;
            var actionType = assembly.GetType(className);
            Trace.TraceInformation("BLA!!!!");
            var inputType = assembly.GetType(className + "Input");
            var outputType = assembly.GetType(className + "Output");
            Trace.TraceInformation("{0}; {1}; {2}", actionType, inputType, outputType);
            dynamic input = JsonDecode(content, inputType);
            Trace.TraceInformation("PreCreate");
            // Activator picks a constructor that matches the decoded input's runtime type, so the
            // action must accept its input object as its only constructor argument.
            dynamic wfAction = Activator.CreateInstance(actionType, input);
            Trace.TraceInformation("PreRun");
            // Run is bound dynamically, so the runtime type of its awaited result decides what is
            // serialized.
            var result = await wfAction.Run();
            Trace.TraceInformation("PostRun");
            return JsonEncode(result);
        }

        public static async Task<string> RunTaskDirectAction(string content, Assembly assembly)
        {
            var className = JsonDecode<WFActionInput>(content).ClassName;
            var actionType = assembly.GetType(className);
            var inputType = assembly.GetType(className + "Input");
            var outputType = assembly.GetType(className + "Output");
            dynamic input = JsonDecode(content, inputType);
            dynamic wfAction = Activator.CreateInstance(actionType, input);
            WFActionOutput output = await wfAction.Run();
            // A Waiting state returns null, so no output is returned and no end event is published
            // until the action finishes.
            if (output.State == State.Waiting)
                return null;
            // Publishes the same end event repeatedly, named by EndEventID in "N" format (32 hex
            // digits, no hyphens). Delays grow by 5 seconds each round, giving waits of 5, 10, 15,
            // 20 and 25 seconds, about five publishes before the one-minute check fails.
            async Task publishEndEvent()
            {
                var startDate = DateTime.UtcNow;
                var elapsedCounter = 1;
                do
                {
                    await wfAction.PublishCustomEvent(input.EndEventID.ToString("N"), JsonEncode<WFActionOutput>(output));
                    await Task.Delay(TimeSpan.FromSeconds(5 * elapsedCounter++)); // Progressive throttle
                }
                while (DateTime.UtcNow.Subtract(startDate) < TimeSpan.FromMinutes(1));
            }
            // The caller does not await publishing, so the output is returned at once while the
            // end events continue in the background.
            _ = Task.Run(() => publishEndEvent());
            return JsonEncode<WFActionOutput>(output);
        }
        public static IDirectActionWF CreateAction(string content, Assembly assembly)
        {
            // Returns null rather than throwing when the request decodes to null or the class name
            // matches no type.
            var inputData = JsonDecode<WFActionInput>(content);
            if (inputData == null)
                return null;
            var className = inputData.ClassName;
            var actionType = assembly.GetType(className);
            if (actionType == null)
                return null;
            var inputType = assembly.GetType(className + "Input");
            var outputType = assembly.GetType(className + "Output");
            dynamic input = JsonDecode(content, inputType);
            dynamic wfAction = Activator.CreateInstance(actionType, input);
            return wfAction;
        }
        public static async Task<string> RunTaskAction(string content, Assembly assembly)
        {
            // The request wraps two payloads. Input carries ClassName; Input and Data are each
            // re-encoded, then decoded into the action's "Input" and "Data" types.
            var _input = JsonDecode<TaskActionInput<dynamic, dynamic>>(content);
            var className = JsonDecode<WFActionInput>(JsonEncode(_input.Input)).ClassName;
            var actionType = assembly.GetType(className);
            var inputType = assembly.GetType(className + "Input");
            var dataType = assembly.GetType(className + "Data");
            var input = JsonDecode(JsonEncode(_input.Input), inputType);
            var data = JsonDecode(JsonEncode(_input.Data), dataType);
            var taskAction = Activator.CreateInstance(actionType, input);
            var result = await taskAction.Run(data);
            return JsonEncode(result);
        }
        public static async Task<string> GetStateAction(string content, Assembly assembly)
        {
            // Data is decoded as a Guid and passed to GetState.
            var _input = JsonDecode<TaskActionInput<dynamic, Guid>>(content);
            var className = JsonDecode<WFActionInput>(JsonEncode(_input.Input)).ClassName;
            var actionType = assembly.GetType(className);
            var inputType = assembly.GetType(className + "Input");
            var outputType = assembly.GetType(className + "Output");
            var input = JsonDecode(JsonEncode(_input.Input), inputType);
            var instance = Activator.CreateInstance(actionType, input);
            var state = await instance.GetState(_input.Data);
            return JsonEncode(state);
        }
    }
}
