<%@ WebHandler Language="C#" Class="LANDETRO.WebMonitor.GUI.SiteHitsFloatingChart" %>
