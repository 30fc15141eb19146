<%@ Page Language="C#" AutoEventWireup="true" Inherits="FT.PaymentGateway.ProcessSendData" %>
<form id="frmProcessSendData" runat="server"></form>
