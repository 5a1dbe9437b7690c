/*
 * Request bodies that the app builds from its own models before calling the API. Each class with a
 * parameterized constructor copies fields from a service order, user or part order into flat
 * properties. The API and part-order payloads also stamp Endpoints.APP_VERSION on each request.
 * Parameterless constructors allow empty instances filled through property setters. The
 * attachment-check and e-mail classes share a base holding AttendantID, and part-specific
 * subclasses add DanfeNumber and PV.
 */
using System;
using System.Collections.Generic;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services.API;

namespace JalveNix.Tecnicos.ServiceModels
{
	public class PostDataRat
	{
		public PostDataRat()
		{
		}

		/// <summary>
		/// Copies the four contact fields and stores both lists by reference, so later edits to
		/// those lists show up here. A null serviceOrder throws on the first member access.
		/// </summary>
		public PostDataRat(ServiceOrder serviceOrder, List<RatPointViewModel> ratPoints, List<RatAnalysis> ratAnalyses)
		{
			ContactName = serviceOrder.ContactClientName;
			ContactPhone = serviceOrder.ContactClientPhone;
			ContactEmail = serviceOrder.ContactClientEmail;
			// The job title is taken from the contact's office field.
			ContactJob =  serviceOrder.ContactClientOffice;
			Analysis = ratAnalyses;
			Points = ratPoints;
		}

		public string ContactName { get; set; }
		public string ContactPhone { get; set; }
		public string ContactEmail { get; set; }
		public string ContactJob { get; set; }
		public List<RatAnalysis> Analysis { get; set; }
		public List<RatPointViewModel> Points { get; set; }
	}

	public class PostDataAPI
	{
		public PostDataAPI()
		{
		}

		/// <summary>
		/// User.Id fills User, the token fills Token, and the version is the app constant rather
		/// than a caller value.
		/// </summary>
		public PostDataAPI(User user, string msg)
		{
			Token = user.UserToken;
			User = user.Id;
			VersionApp = Endpoints.APP_VERSION;
			Msg = msg;
		}

		public string Token { get; set; }
		public string User { get; set; }
		public string Msg { get; set; }
		public string VersionApp { get; set; }
	}

	public class PostDataPartOrder
	{
		public PostDataPartOrder() { }

		/// <summary>
		/// The lat and lng values pass through as nullable, so a missing location stays null. The
		/// order's observation text becomes Msg, and count is stored as the attachment count.
		/// </summary>
		public PostDataPartOrder(User user, PartOrder partOrder, int count, double? lat, double? lng)
		{
			UserToken = user.UserToken;
			SchedulingID = partOrder.ScheduleId;
			PV = partOrder.PV;
			DanfeNumber = partOrder.DanfeNumber;
			Msg = partOrder.RegisterObservation;
			OSID = partOrder.ServiceOrderId;
			Version = Endpoints.APP_VERSION;
			DateAttendantApp = partOrder.DateAttendantApp;
			AttchmentCount = count;
			Lat = lat;
			Lng = lng;
		}

		public string UserToken { get; set; }
		public int SchedulingID { get; set; }
		public string PV { get; set; }
		public string DanfeNumber { get; set; }
		public string Msg { get; set; }
		public int OSID { get; set; }
		public string Version { get; set; }
		public string DateAttendantApp { get; set; }
		public int AttchmentCount { get; set; }
		public double? Lat { get; set; }
		public double? Lng { get; set; }
	}

	/// <summary>
	/// Carries both a single FileName and a FilesName list, so one payload shape can name one file
	/// or several.
	/// </summary>
	public class PostCheckBaseAttachment
	{
        public int AttendantID { get; set; }
		public string FileName { get; set; }
		public List<string> FilesName { get; set; }
	}

	public class PostCheckAttachmentPart : PostCheckBaseAttachment
	{
		public string DanfeNumber { get; set; }
		public string PV { get; set; }
	}

	public class PostDataBaseSendEmail
	{
		public int AttendantID { get; set; }
		public string Data { get; set; }
	}

	/// <summary>
	/// Adds the same DanfeNumber and PV pair used by the part attachment check.
	/// </summary>
	public class PostPartSendEmail : PostDataBaseSendEmail
	{
		public string DanfeNumber { get; set; }
		public string PV { get; set; }
	}

	public class PartStatusUpdate
	{
		public string Danfe { get; set; }
		public string PV { get; set; }
		public string Status { get; set; }
	}
}
