/*
 * Rebindable input actions: camera movement, time speed, screenshots and furniture placement
 * controls.
 */
using System;

[Serializable]
public enum Keybinding
{
	CameraMoveForward,
	CameraMoveBack,
	CameraMoveLeft,
	CameraMoveRight,
	CameraRotate,
	TimePause,
	TimeNormal,
	TimeFast,
	TimeVeryFast,
	Screenshot,
	ShowFPS,
	MultipleOrders,
	FurnitureRotateLeft,
	FurnitureRotateRight,
	HalfGridBuilding
}
