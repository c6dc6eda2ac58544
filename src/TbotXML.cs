/*
 * Root object for save data serialized by XmlSerializer under a Trashbot root element. It holds
 * currency and progress counters, achievement flags, orders, owned parts and robots, four base
 * arrays, champion counters and four string lists.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// XmlRoot renames the root element; without it the element would be named after the class.
/// </summary>
[XmlRoot("Trashbot")]
public class TbotXML
{
	[XmlElement]
	public int repairKits;
	[XmlElement]
	public int coins;
	[XmlElement]
	public int bots;
	[XmlElement]
	public int ordersComplete;

	[XmlElement]
	public bool noads;

	/// <summary>
	/// Completion and sent state are kept in separate flags, so each achievement has one of each.
	/// </summary>
	[XmlElement]
	public bool ach1complete;
	[XmlElement]
	public bool ach2complete;
	[XmlElement]
	public bool ach3complete;
	[XmlElement]
	public bool ach4complete;
	[XmlElement]
	public bool ach5complete;

	[XmlElement]
	public bool ach1sent;
	[XmlElement]
	public bool ach2sent;
	[XmlElement]
	public bool ach3sent;
	[XmlElement]
	public bool ach4sent;
	[XmlElement]
	public bool ach5sent;

	[XmlElement]
	public string ordersTime;

	/// <summary>
	/// [XmlElement] on a list writes each order as a repeated element directly under the root, with
	/// no wrapper element around them.
	/// </summary>
	[XmlElement]
	public List<Orders> orders;

	[XmlElement]
	public MyRobots activeRobot;

	/// <summary>
	/// [XmlArray] instead wraps all items in one container element named after the field, unlike
	/// the [XmlElement] lists.
	/// </summary>
	[XmlArray]
	public List<TruckParts> truckParts;
	[XmlArray]
	public List<MyParts> myParts;
	[XmlArray]
	public List<MyRobots> myRobots;

	[XmlArray]
	public BaseData[] bases1;
	[XmlArray]
	public BaseData[] bases2;
	[XmlArray]
	public BaseData[] bases3;
	[XmlArray]
	public BaseData[] bases4;

	[XmlElement]
	public int champFight1;
	[XmlElement]
	public int champFight2;
	[XmlElement]
	public int champFight3;
	[XmlElement]
	public int champFight4;

	[XmlElement]
	public int champConstruct1;
	[XmlElement]
	public int champConstruct2;
	[XmlElement]
	public int champConstruct3;
	[XmlElement]
	public int champConstruct4;

	/// <summary>
	/// Each string is written as its own repeated element, as with the orders list.
	/// </summary>
	[XmlElement]
	public List<string> trash1;
	[XmlElement]
	public List<string> trash2;
	[XmlElement]
	public List<string> trash3;
	[XmlElement]
	public List<string> trash4;
}
