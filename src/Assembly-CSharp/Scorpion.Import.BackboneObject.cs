/*
 * Plain data holders filled during import. BackboneObject gathers one object's movement and
 * collision types, per-direction acceleration and speed, sprite and animation names, combat
 * values, and names of divert targets. Its Speed and Acceleration properties write all four
 * directions at once. BackboneEvent pairs a rectangle with lists of BackboneEventBlock cell
 * changes and optional teleport data.
 */
using Assets.Scripts;
using Newtonsoft.Json;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Scorpion.Import
{
	public class BackboneObject
	{
		public MoveTypes MoveType;
		public CollisionTypes CollisionType;

		public float Acceleration_Left;
		public float Acceleration_Right;
		public float Acceleration_Up;
		public float Acceleration_Down;

		public float Speed_Left;
		public float Speed_Right;
		public float Speed_Up;
		public float Speed_Down;

		public string Name;
		public string Divert_Spawn;
		public string Divert_Attack;
		public string Divert_Timer;
		public float Timer;
		public bool HasAttackAnims;

		public int Height = 16;
		public int Width = 16;
		public int NudgeY = 15;

		public AMSP Object;
		public int FirstSprite;
		/// <summary>
		/// Each animation array has a fixed eight entries and starts with null names until filled.
		/// </summary>
		public string[] IdleAnims = new string[8];
		public string[] WalkAnims = new string[8];
		public string[] AttackAnims = new string[8];
		public int DieFrame;
		public int DieFrameTotal;
		public int AttackDelay;
		public int Damage;
		public int Energy;
		public bool ChangesToObject;
		public int ChangesToObjectType { get; internal set; }

		public string Divert_ProjectileCollision;
		public string Divert_PlayerCollision;
		public int EnemyProjectile;

		public bool IsProjectile;
		internal int KillSound;
		internal bool KillableEnemy;
		internal string Projectile;
		internal bool IsPlayer;
		/// <summary>
		/// Starts at −1 unless set.
		/// </summary>
		internal int TileID = -1;
		/// <summary>
		/// The getter averages the four directions: 2, 2, 4 and 4 give 3. The setter writes one
		/// value to all four.
		/// </summary>
		public float Speed
		{
			get
			{
				return (Speed_Left + Speed_Right + Speed_Down + Speed_Up) / 4;
			}
			set
			{
				Speed_Left = Speed_Right = Speed_Down = Speed_Up = value;
			}
		}
		/// <summary>
		/// Write-only: it sets all four directional accelerations to the same value.
		/// </summary>
		public float Acceleration
		{
			set
			{
				Acceleration_Left = Acceleration_Right = Acceleration_Down = Acceleration_Up = value;
			}
		}
	}

	public class BackboneEvent
	{
		public Rectangle Rect;
		/// <summary>
		/// Blocks and Spawns both start empty and hold the same cell-change type.
		/// </summary>
		public List<BackboneEventBlock> Blocks = new List<BackboneEventBlock>();
		public List<BackboneEventBlock> Spawns = new List<BackboneEventBlock>();
		public string DivertTo;

		public bool IsTeleport;
		public int TeleportX;
		public int TeleportY;
		public int Scene;
		internal XML.Object EventObj;


	}

	public class BackboneEventBlock
	{
		public int ChangeX;
		public int ChangeY;
		public int ChangeTo;
	}
}
