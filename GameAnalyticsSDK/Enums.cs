/*
 * Value sets for analytics gender, resource flow, error severity and progression status; each
 * starts with Undefined, the zero default.
 */
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAGender
	{
		Undefined,
		male,
		female
	}

	public enum GAResourceFlowType
	{
		Undefined,
		Source,
		Sink
	}

	public enum GAErrorSeverity
	{
		Undefined,
		Debug,
		Info,
		Warning,
		Error,
		Critical
	}

	public enum GAProgressionStatus
	{
		Undefined,
		Start,
		Complete,
		Fail
	}
}
