/*
 * Draws a gizmo of a chosen shape and color at a point. Also holds a friend's name, online flag
 * and room, to report whether they are offline, on master or playing.
 */
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.GUI
{
	public class GizmoTypeDrawer
	{
		public GizmoTypeDrawer()
		{
		}

		public static void Draw(Vector3 center, GizmoType type, Color color, float size)
		{
			Gizmos.color = color;
			switch (type)
			{
				case GizmoType.Cube:
					Gizmos.DrawCube(center, Vector3.one * size);
					break;
				case GizmoType.Sphere:
					// size is the full width, so the spheres use half of it as their radius.
					Gizmos.DrawSphere(center, size * 0.5f);
					break;
				case GizmoType.WireCube:
					Gizmos.DrawWireCube(center, Vector3.one * size);
					break;
				case GizmoType.WireSphere:
					Gizmos.DrawWireSphere(center, size * 0.5f);
					break;
			}
		}
	}
}

public class FriendInfo
{
	public string Name { get; protected internal set; }

	public bool IsOnline { get; protected internal set; }

	public string Room { get; protected internal set; }

	public bool IsInRoom
	{
		// A friend counts as in a room only if online and the room name is not null or empty.
		get { return IsOnline && !string.IsNullOrEmpty(Room); }
	}

	public override string ToString()
	{
		return string.Format("{0}\t is: {1}", Name, !IsOnline ? "offline" : IsInRoom ? "playing" : "on master");
	}
}
