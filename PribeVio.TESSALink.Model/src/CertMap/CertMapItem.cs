/*
 * Describes one item to place on a map: its id, name, image, tenant, type and GPS position, plus
 * free-form extra string properties.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PribeVio.TESSALink.Model.CertMap
{
	public class CertMapItem : ValueObject
	{
		/// <summary>
		/// Extra key-value pairs travel here without being added as fields; the property may be
		/// null.
		/// </summary>
		public Dictionary<string, string> AdditionalProperties { get; set; }
		public GpsCoordinate GpsCoordinate { get; set; }
		public string Id { get; set; }
		public string Image { get; set; }
		public string Name { get; set; }
		public string TenantId { get; set; }
		public CertMapItemType Type { get; set; }
	}
}
