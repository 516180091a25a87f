/*
 * Step results: continue, wait a frame, fail, complete or restart.
 */
using System;

[Serializable]
internal enum YieldResult
{
	Continue,
	WaitFrame,
	Failed,
	Completed,
	Restart
}
