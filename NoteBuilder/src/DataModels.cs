/*
 * Plain data holders: one record carries a note, categories, five segment and four field strings,
 * and a date, and a wrapper holds a list of these records.
 */
using System;
using System.Collections.Generic;

namespace NoteBuilder
{
	#region Sample Template Class
	public class SampleTemplate
	{
		public string Note { get; set; }
		public string Categories { get; set; }
		public string Segment1 { get; set; }
		public string Field1 { get; set; }
		public string Segment2 { get; set; }
		public string Field2 { get; set; }
		public string Segment3 { get; set; }
		public string Field3 { get; set; }
		public string Segment4 { get; set; }
		public string Field4 { get; set; }
		public string Segment5 { get; set; }
		public DateTime TestDate { get; set; }
	}

	public class SampleTemplateList
	{
		/// <summary>
		/// No initializer is given, so this list stays null until something assigns it.
		/// </summary>
		public List<SampleTemplate> sampleData { get; set; }
	}
	#endregion
}
