/*
 * Input handed to CommonActionWF's constructor, which copies its URL, instance id, licensing key
 * and logging flag. Also holds the attribute that marks properties for the workflow state store.
 */
using System;

namespace FenmeBex.Activities.Common
{
	public class WFActionInput
	{
		public string TargetUrl { get; set; }
		public Guid InstanceWfId { get; set; }
		public string ClassName { get; set; }
        public bool? LoggingEnabledGlobal { get; set; }

		public string LicensingKey { get; set; }
		
		public Guid EndEventID { get; set; }

		/// <summary>
		/// Incremented by each CommonActionWF constructor that receives this object.
		/// </summary>
		public int Stage { get; set; }
	}

    /// <summary>
    /// Signals that property is for storing 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class WFStorePropertyAttribute : System.Attribute
    {
        public string Name { get; set; }
    }
}
