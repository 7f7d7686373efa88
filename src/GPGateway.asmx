<%@ WebService Class="TelteRo.WebServices.Gateway.GPGateway" %>
